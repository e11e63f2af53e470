/*
 * Writes OOPMethodRequest by hand because Arguments is object[]. Types are stored as
 * assembly-qualified names, and each argument is written with the caller's serializer. On reading,
 * the type names are resolved first and each argument is converted to the type at the same index,
 * so it keeps its declared type instead of a loose JSON value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Drarivel.Updates.Ipc.gRPC.Commons
{
    /// <summary>
    /// Writes the types by assembly-qualified name, and reads each argument back as its declared
    /// type.
    /// </summary>
    public class OOPMethodRequestConverter : JsonConverter<OOPMethodRequest>
    {
        public override void WriteJson(JsonWriter writer, OOPMethodRequest value, JsonSerializer serializer)
        {
            new JObject
            {
                // ServiceType and ArgumentTypes must be set, or writing throws; a null Arguments
                // is written as an empty array.
                [nameof(OOPMethodRequest.ServiceType)] = value.ServiceType.AssemblyQualifiedName,
                [nameof(OOPMethodRequest.MethodName)] = value.MethodName,
                [nameof(OOPMethodRequest.ArgumentTypes)] = new JArray(value.ArgumentTypes.Select(t => t.AssemblyQualifiedName)),
                [nameof(OOPMethodRequest.Arguments)] = new JArray((value.Arguments ?? Array.Empty<object>())
                    .Select(a => a == null ? JValue.CreateNull() : JToken.FromObject(a, serializer))),
            }.WriteTo(writer);
        }

        public override OOPMethodRequest ReadJson(JsonReader reader, Type objectType, OOPMethodRequest existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var json = JObject.Load(reader);
            // With throwOnError true, a type name the reading side cannot resolve throws instead
            // of giving null.
            var argumentTypes = json[nameof(OOPMethodRequest.ArgumentTypes)].Select(t => Type.GetType((string)t, true)).ToArray();
            // Arguments must not outnumber ArgumentTypes. For a method taking (string, Guid),
            // ["x", "6f1c…"] is read back as a string and a Guid rather than two strings.
            var arguments = json[nameof(OOPMethodRequest.Arguments)].Select((a, i) => a.ToObject(argumentTypes[i], serializer)).ToArray();
            return new OOPMethodRequest
            {
                ServiceType = Type.GetType((string)json[nameof(OOPMethodRequest.ServiceType)], true),
                MethodName = (string)json[nameof(OOPMethodRequest.MethodName)],
                ArgumentTypes = argumentTypes,
                Arguments = arguments,
            };
        }
    }
}
