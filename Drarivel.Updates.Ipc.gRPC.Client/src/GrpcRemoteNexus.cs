/*
 * Forwards interface method calls over gRPC. Each call is described by its interface type, method
 * name, declared parameter types and arguments. That description is serialized to JSON with
 * OOPMethodRequestConverter, parsed into a protobuf Value and sent. CallMethod converts the reply
 * to the method's return type, while InvokeMethod ignores any reply. In both methods, a non-null
 * Exception in the reply is deserialized and thrown locally.
 */
using System;
using Google.Protobuf;
using GrpcDotNetNamedPipes;
using Drarivel.Updates.Ipc.Commons;
using Drarivel.Updates.Ipc.gRPC.Commons;
using DrarivelGrpcServices;
using Newtonsoft.Json;
using System.Reflection;
using static DrarivelGrpcServices.DrarivelRemoteService;
using System.Linq;
using Newtonsoft.Json.Linq;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace Drarivel.Updates.Ipc.gRPC.Client
{       
    public class GrpcRemoteNexus : IRemoteNexus
    {
        private DrarivelRemoteServiceClient client;

        public GrpcRemoteNexus(DrarivelRemoteServiceClient client)
        {
            this.client = client;
        }

        public object CallMethod(System.Type targetInterface, MethodInfo methodInfo, object[] parameters)
        {
            string request_json = JsonConvert.SerializeObject(CreateMethodRequest(targetInterface, methodInfo, parameters), new JsonConverter[] {new OOPMethodRequestConverter()});

            // ParseJson turns the JSON text into a protobuf Value so it fits the request's message
            // field, and it throws if the text is not valid JSON.
            var response = client.CallMethod(new InvokeRequest() { OopMethodRequest = Value.Parser.ParseJson(request_json) });

            if (response.Exception == null)
            {
                // The protobuf reply is formatted back to JSON text, and Newtonsoft then maps it
                // onto methodInfo.ReturnType.
                return JsonConvert.DeserializeObject(JsonFormatter.Default.Format(response.Response), methodInfo.ReturnType);
            }
            else
            {
                // The cast throws InvalidCastException if the deserialized object is not an
                // Exception.
                throw (Exception)JsonConvert.DeserializeObject(JsonFormatter.Default.Format(response.Exception), new ExceptionSerializerSettings());
            }
        }

        private OOPMethodRequest CreateMethodRequest(System.Type targetInterface, MethodInfo methodInfo, object[] parameters)
        {
            return new OOPMethodRequest()
            {
                ServiceType = targetInterface,
                MethodName = methodInfo.Name,
                ArgumentTypes = methodInfo.GetParameters().Select(x => x.ParameterType).ToArray(),
                Arguments = parameters
            };
        }

        public void InvokeMethod(System.Type targetInterface, MethodInfo methodInfo, object[] parameters)
        {
            // Builds the same request that CreateMethodRequest produces, inline.
            string request_json = JsonConvert.SerializeObject(new OOPMethodRequest()
            {
                ServiceType = targetInterface,
                MethodName = methodInfo.Name,
                ArgumentTypes = methodInfo.GetParameters().Select(x => x.ParameterType).ToArray(),
                Arguments = parameters
            }, new JsonConverter[] {new OOPMethodRequestConverter()});

            // Uses the separate InvokeMethod RPC; only the reply's Exception field is examined.
            var response = client.InvokeMethod(new InvokeRequest() { OopMethodRequest = Value.Parser.ParseJson(request_json) });
            if (response.Exception == null)
            {
                return;
            }
            else
            {
                throw (Exception)JsonConvert.DeserializeObject(JsonFormatter.Default.Format(response.Exception), new ExceptionSerializerSettings());
            }
        }
    }
}
