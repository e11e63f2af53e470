using Newtonsoft.Json;

namespace Drarivel.Updates.Ipc.gRPC.Commons
{
    /// <summary>
    /// Carries an exception with its type name, so that the other side rebuilds the same type.
    /// </summary>
    public class ExceptionSerializerSettings : JsonSerializerSettings
    {
        public ExceptionSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.All;
            MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead;
        }
    }
}
