namespace Drarivel.Updates.Ipc.gRPC.Commons
{
    /// <summary>
    /// A call of a component method made from another host.
    /// </summary>
    public class OOPMethodRequest
    {
        public Type ServiceType { get; set; }
        public string MethodName { get; set; }
        public Type[] ArgumentTypes { get; set; }
        public object[] Arguments { get; set; }
    }
}
