namespace Drarivel.Updates.Client.Domain
{
    /// <summary>
    /// Where the cloud REST API is reached.
    /// </summary>
    public class RestConfiguration
    {
        public string Host { get; set; }
    }
}
