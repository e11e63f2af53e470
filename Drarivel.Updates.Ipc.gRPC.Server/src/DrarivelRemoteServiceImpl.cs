/*
 * Serves the two remote-call operations by turning each request's protobuf payload into JSON and
 * then into an OOPMethodRequest. It finds the named method on the request's service type by its
 * argument types and hands it to the shared IRemoteNexus. CallMethod returns the result as a
 * protobuf Value, while InvokeMethod returns an empty response on success. Failures after parsing
 * come back serialized in the response's Exception field rather than as gRPC errors.
 */
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Drarivel.Updates.Ipc.gRPC.Commons;
using DrarivelGrpcServices;
using Newtonsoft.Json;
using System.Diagnostics;
using Drarivel.Updates.Ipc.Commons;

namespace Drarivel.Updates.Ipc.gRPC.Server
{
    internal class DrarivelRemoteServiceImpl : DrarivelRemoteService.DrarivelRemoteServiceBase
    {
        private readonly IRemoteNexus proxyInstance;

        public DrarivelRemoteServiceImpl(IRemoteNexus proxyInstance)
        {
            this.proxyInstance = proxyInstance;
        }

        public override Task<CallMethodResponse> CallMethod(InvokeRequest request, ServerCallContext context)
        {
            var response = new CallMethodResponse();

            // Protobuf JSON is re-read by Newtonsoft with the custom converter, and this runs
            // before the try, so a request that fails to parse faults the gRPC call instead of
            // filling Exception.
            var targetMethod = JsonConvert.DeserializeObject<OOPMethodRequest>(JsonFormatter.Default.Format(request.OopMethodRequest), new OOPMethodRequestConverter());
            try
            {
                // GetMethod matches exact parameter types, so ArgumentTypes picks between
                // overloads, and no match gives null.
                var targetMethodInfo = targetMethod!.ServiceType.GetMethod(targetMethod.MethodName, targetMethod.ArgumentTypes);
                if (targetMethodInfo == null)
                {
                    throw new Exception($"Unable to find the target function [{targetMethod.ServiceType.Name}.{targetMethod.MethodName}] with the provided argument types.");
                }

                var returnValue = proxyInstance.CallMethod(targetMethod.ServiceType, targetMethodInfo, targetMethod.Arguments);

                // The result goes through JSON text so Value.Parser can build a protobuf Value,
                // and a null return becomes the JSON null value.
                var returnValueStr = JsonConvert.SerializeObject(returnValue);
                response.Response = Value.Parser.ParseJson(returnValueStr);
            }
            catch (Exception ex)
            {
                // The exception is shaped by ExceptionSerializerSettings, so the caller gets a
                // JSON copy and not a gRPC status.
                var oopMethodExceptionString = JsonConvert.SerializeObject(ex, new ExceptionSerializerSettings());
                Debug.Write(oopMethodExceptionString);

                response.Exception = Value.Parser.ParseJson(oopMethodExceptionString);
            }

            return Task.FromResult(response);
        }

        public override Task<InvokeMethodResponse> InvokeMethod(InvokeRequest request, ServerCallContext context)
        {
            var oopMethodRequest = JsonConvert.DeserializeObject<OOPMethodRequest>(JsonFormatter.Default.Format(request.OopMethodRequest), new OOPMethodRequestConverter());

            var response = new InvokeMethodResponse();
            try
            {
                // This is the same lookup as CallMethod, but whatever the nexus does with the
                // call, nothing is put in the response on success.
                var targetMethodInfo = oopMethodRequest!.ServiceType.GetMethod(oopMethodRequest.MethodName, oopMethodRequest.ArgumentTypes);
                if (targetMethodInfo == null)
                {
                    throw new Exception($"Unable to find the target method [{oopMethodRequest.ServiceType.Name}.{oopMethodRequest.MethodName}] with the provided argument types.");
                }

                proxyInstance.InvokeMethod(oopMethodRequest.ServiceType, targetMethodInfo, oopMethodRequest.Arguments);
            }
            catch (Exception ex)
            {
                var oopMethodExceptionString = JsonConvert.SerializeObject(ex, new ExceptionSerializerSettings());
                Debug.Write(oopMethodExceptionString);
                response.Exception = Value.Parser.ParseJson(oopMethodExceptionString);
            }

            return Task.FromResult(response);
        }
    }
}
