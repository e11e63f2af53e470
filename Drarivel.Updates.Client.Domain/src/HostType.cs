namespace Drarivel.Updates.Client.Domain
{
    /// <summary>
    /// The kind of program that hosts the updates client: the workstation program (Core), the
    /// installation engine, or the engine running as a separate process or as a service.
    /// </summary>
    public enum HostType
    {
        Core,
        Engine,
        Process,
        Service
    }
}
