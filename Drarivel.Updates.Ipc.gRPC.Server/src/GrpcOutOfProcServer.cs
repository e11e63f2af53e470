/*
 * Hosts the remote service on a named pipe. Start creates one NodesRemoteNexus and limits pipe
 * access to the given users group plus the running account. It then picks the pipe name by host
 * type, binds the gRPC service and starts listening. Stop kills and disposes the server, and
 * Dispose calls Stop only if it has not run yet.
 */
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

      // The trusted users group may call the components; only this process's own account may
      // create instances of the pipe.
      PipeAccessRule pipeAccessRule = new(new NTAccount(usersGroup),
                                          PipeAccessRights.ReadWrite |
                                          PipeAccessRights.WriteAttributes |
                                          PipeAccessRights.ReadExtendedAttributes |
                                          PipeAccessRights.WriteExtendedAttributes |
                                          PipeAccessRights.ReadAttributes |
                                          PipeAccessRights.ReadPermissions,
                                          AccessControlType.Allow);
      PipeSecurity pipeSecurity = new();

      pipeSecurity.AddAccessRule(pipeAccessRule);
      pipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));

      // CurrentUserOnly is off so the PipeSecurity rules above decide who may connect, instead of
      // only the current user.
      NamedPipeServerOptions options = new(){
        CurrentUserOnly = false,
        PipeSecurity = pipeSecurity
      };

      // Process and service hosts listen on different pipe names, and any host type other than
      // Process gets the service pipe.
      if (hostType == HostType.Process)
      {
      server = new NamedPipeServer("drarivel-update-tool-ipc-process", options);
      }
      else
      {
      server = new NamedPipeServer("drarivel-update-tool-ipc-service", options);
      }
      // Every call on this server goes to the single nexus created at the top of this method.
      DrarivelGrpcServices.DrarivelRemoteService.BindService(server.ServiceBinder, new DrarivelRemoteServiceImpl(remoteNexusImpl));

      server.Start();
    }

    public void Stop()
    {
      // The flag is set first so a later Dispose skips a second teardown.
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
