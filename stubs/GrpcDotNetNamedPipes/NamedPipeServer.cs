// Stand-in for the outside package GrpcDotNetNamedPipes (not served by any registry): the server
// side of gRPC unary calls over a named pipe. Only the members the updates client calls are here.
using System.IO.Pipes;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    public class NamedPipeServerOptions
    {
        public bool CurrentUserOnly { get; set; }
        public PipeSecurity PipeSecurity { get; set; }
    }

    /// <summary>
    /// Serves the unary methods bound through ServiceBinder on a named pipe.
    /// </summary>
    public class NamedPipeServer : IDisposable
    {
        private readonly string pipeName;
        private readonly NamedPipeServerOptions options;
        private readonly Binder binder = new();
        private readonly CancellationTokenSource stopping = new();

        public NamedPipeServer(string pipeName, NamedPipeServerOptions options)
        {
            this.pipeName = pipeName;
            this.options = options;
        }

        public ServiceBinderBase ServiceBinder => binder;

        public void Start()
        {
            Task.Run(AcceptLoop);
        }

        public void Kill()
        {
            stopping.Cancel();
        }

        public void Dispose()
        {
            Kill();
        }

        private async Task AcceptLoop()
        {
            while (!stopping.IsCancellationRequested)
            {
                // Only CurrentUserOnly shapes the pipe here; PipeSecurity is never applied, unlike
                // the real server, which sets it on the pipe.
                var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, options.CurrentUserOnly ? PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly : PipeOptions.Asynchronous);
                try
                {
                    await pipe.WaitForConnectionAsync(stopping.Token);
                }
                catch (OperationCanceledException)
                {
                    pipe.Dispose();
                    return;
                }

                _ = Task.Run(() => Serve(pipe));
            }
        }

        private async Task Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                var methodName = System.Text.Encoding.UTF8.GetString(PipeFrames.Read(pipe));
                var request = PipeFrames.Read(pipe);
                StatusCode status;
                byte[] response;
                if (!binder.Handlers.TryGetValue(methodName, out var handler))
                {
                    (status, response) = (StatusCode.Unimplemented, System.Text.Encoding.UTF8.GetBytes($"Unknown method {methodName}"));
                }
                else
                {
                    try
                    {
                        (status, response) = (StatusCode.OK, await handler(request));
                    }
                    catch (Exception e)
                    {
                        (status, response) = (StatusCode.Unknown, System.Text.Encoding.UTF8.GetBytes(e.Message));
                    }
                }

                PipeFrames.Write(pipe, new[] { (byte)status });
                PipeFrames.Write(pipe, response);
            }
        }

        private class Binder : ServiceBinderBase
        {
            public readonly Dictionary<string, Func<byte[], Task<byte[]>>> Handlers = new();

            /// <summary>
            /// Only unary methods are bound, and each handler gets null as its ServerCallContext;
            /// the other AddMethod overloads keep ServiceBinderBase's NotImplementedException,
            /// while the real server binds streaming methods too.
            /// </summary>
            public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, UnaryServerMethod<TRequest, TResponse> handler)
            {
                Handlers[method.FullName] = async data =>
                    PipeFrames.Serialize(method.ResponseMarshaller, await handler(PipeFrames.Deserialize(method.RequestMarshaller, data), null));
            }
        }
    }
}
