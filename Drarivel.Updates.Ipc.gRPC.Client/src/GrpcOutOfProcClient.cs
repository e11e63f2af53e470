/*
 * Builds out-of-process clients that talk to a host on the local machine ('.') over a named pipe.
 * The factory only constructs a GrpcOutOfProcClient. Its constructor opens the pipe channel, wraps
 * it in the generated gRPC client and gives that client to a GrpcRemoteNexus, which RetrieveNexus
 * then hands out.
 */
using GrpcDotNetNamedPipes;
using Drarivel.Updates.Ipc.Commons;
using Drarivel.Updates.Client.Domain;

namespace Drarivel.Updates.Ipc.gRPC.Client
{
    public class GrpcOutOfProcClientFactory : IRemoteClientFactory
    {
        public IRemoteClient CreateRemoteClient(HostType hostType)
        {
            return new GrpcOutOfProcClient(hostType);
        }
    }

    public class GrpcOutOfProcClient : IRemoteClient
    {
        private HostType hostType;
        private DrarivelGrpcServices.DrarivelRemoteService.DrarivelRemoteServiceClient client;
        private IRemoteNexus remoteNexus;

        public GrpcOutOfProcClient(HostType hostType)
        {
            this.hostType = hostType;

            NamedPipeChannel channel;

            // Only HostType.Service selects the service pipe; every other host type falls through
            // to the process pipe.
            if (hostType == HostType.Service)
            { // Service Channel
                channel = new NamedPipeChannel(".", "drarivel-update-tool-ipc-service");
            }
            else
            { // Process Channel
                channel = new NamedPipeChannel(".", "drarivel-update-tool-ipc-process");
            }

            client = new DrarivelGrpcServices.DrarivelRemoteService.DrarivelRemoteServiceClient(channel);

            remoteNexus = new GrpcRemoteNexus(client);
        }

        /// <summary>
        /// Returns the single nexus made in the constructor, so repeated calls share one channel.
        /// </summary>
        public IRemoteNexus RetrieveNexus()
        {
            return remoteNexus;
        }

    }
}
