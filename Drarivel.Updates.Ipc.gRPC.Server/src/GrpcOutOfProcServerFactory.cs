/*
 * Builds a fresh named-pipe gRPC server, which stays idle until Start is called.
 */
using Drarivel.Updates.Ipc.Commons;

namespace Drarivel.Updates.Ipc.gRPC.Server
{
  public class GrpcOutOfProcServerFactory : IRemoteServerFactory
  {
    public IRemoteServer CreateRemoteServer<TNexus>() where TNexus : IRemoteNexus
    {
      return new GrpcOutOfProcServer();
    }
  }
}
