// Stand-in for the outside package GrpcDotNetNamedPipes (not served by any registry): blocking gRPC
// unary calls over a named pipe (System.IO.Pipes), one call per connection. Only the members the updates
// client calls are here.
using System.IO.Pipes;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    /// <summary>
    /// A gRPC call invoker that sends each unary call to a NamedPipeServer.
    /// </summary>
    public class NamedPipeChannel : CallInvoker
    {
        private readonly string serverName;
        private readonly string pipeName;

        public NamedPipeChannel(string serverName, string pipeName)
        {
            this.serverName = serverName;
            this.pipeName = pipeName;
        }

        /// <summary>
        /// Ignores host and CallOptions, so deadlines and cancellation tokens have no effect here,
        /// while the real GrpcDotNetNamedPipes channel honours both.
        /// </summary>
        public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            using var pipe = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut);
            pipe.Connect();

            PipeFrames.Write(pipe, System.Text.Encoding.UTF8.GetBytes(method.FullName));
            PipeFrames.Write(pipe, PipeFrames.Serialize(method.RequestMarshaller, request));

            var status = (StatusCode)PipeFrames.Read(pipe)[0];
            var payload = PipeFrames.Read(pipe);
            if (status != StatusCode.OK)
            {
                throw new RpcException(new Status(status, System.Text.Encoding.UTF8.GetString(payload)));
            }

            return PipeFrames.Deserialize(method.ResponseMarshaller, payload);
        }

        /// <summary>
        /// Every call shape except the blocking unary one throws NotSupportedException in this
        /// stub, while the real channel also runs async unary and streaming calls.
        /// </summary>
        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
            => throw new NotSupportedException("Only blocking unary calls are supported.");

        public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
            => throw new NotSupportedException("Only blocking unary calls are supported.");

        public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
            => throw new NotSupportedException("Only blocking unary calls are supported.");

        public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
            => throw new NotSupportedException("Only blocking unary calls are supported.");
    }

    /// <summary>
    /// Length-prefixed frames on a pipe.
    /// </summary>
    internal static class PipeFrames
    {
        public static void Write(Stream stream, byte[] data)
        {
            stream.Write(BitConverter.GetBytes(data.Length));
            stream.Write(data);
            stream.Flush();
        }

        public static byte[] Read(Stream stream)
        {
            var length = new byte[4];
            stream.ReadExactly(length);
            var data = new byte[BitConverter.ToInt32(length)];
            stream.ReadExactly(data);
            return data;
        }

        public static byte[] Serialize<T>(Marshaller<T> marshaller, T message)
        {
            var context = new BufferSerializationContext();
            marshaller.ContextualSerializer(message, context);
            return context.Payload;
        }

        public static T Deserialize<T>(Marshaller<T> marshaller, byte[] payload)
        {
            return marshaller.ContextualDeserializer(new BufferDeserializationContext(payload));
        }

        private class BufferSerializationContext : SerializationContext
        {
            private readonly System.Buffers.ArrayBufferWriter<byte> writer = new();

            public byte[] Payload { get; private set; }

            public override void Complete(byte[] payload) => Payload = payload;

            public override System.Buffers.IBufferWriter<byte> GetBufferWriter() => writer;

            public override void SetPayloadLength(int payloadLength)
            {
            }

            public override void Complete() => Payload = writer.WrittenSpan.ToArray();
        }

        private class BufferDeserializationContext : DeserializationContext
        {
            private readonly byte[] payload;

            public BufferDeserializationContext(byte[] payload) => this.payload = payload;

            public override int PayloadLength => payload.Length;

            public override byte[] PayloadAsNewBuffer() => (byte[])payload.Clone();

            public override System.Buffers.ReadOnlySequence<byte> PayloadAsReadOnlySequence() => new(payload);
        }
    }
}
