using GrpcDotNetNamedPipes;
using Drarivel.Updates.Client.Domain;
using Drarivel.Updates.Client.Mediator;
using Drarivel.Updates.Ipc.Commons;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Drarivel.Updates.Ipc.gRPC.Server
{
    internal class GrpcOutOfProcServer : IRemoteServer, IDisposable
  {
    private bool shuttingDown;
    private NamedPipeServer? server;

    public void Start(HostType hostType, string usersGroup)
    {
      IRemoteNexus remoteNexusImpl = new Mediator.NodesRemoteNexus();

      PipeAccessRule pipeAccessRule = new(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                                          PipeAccessRights.ReadWrite |
                                          PipeAccessRights.CreateNewInstance |
                                          PipeAccessRights.WriteAttributes |
                                          PipeAccessRights.ReadExtendedAttributes |
                                          PipeAccessRights.WriteExtendedAttributes |
                                          PipeAccessRights.ReadAttributes |
                                          PipeAccessRights.ReadPermissions,
                                          AccessControlType.Allow);
      PipeSecurity pipeSecurity = new();

      pipeSecurity.AddAccessRule(pipeAccessRule);

      NamedPipeServerOptions options = new(){
        CurrentUserOnly = false,
        PipeSecurity = pipeSecurity
      };

      if (hostType == HostType.Process)
      {
      server = new NamedPipeServer("drarivel-update-tool-ipc-process", options);
      }
      else
      {
      server = new NamedPipeServer("drarivel-update-tool-ipc-service", options);
      }
      DrarivelGrpcServices.DrarivelRemoteService.BindService(server.ServiceBinder, new DrarivelRemoteServiceImpl(remoteNexusImpl));

      server.Start();
    }

    public void Stop()
    {
      shuttingDown = true;
      server?.Kill();
      server?.Dispose();
    }

    public void Dispose()
    {
      if (!shuttingDown)
      {
        Stop();
      }
    }
  }
}
