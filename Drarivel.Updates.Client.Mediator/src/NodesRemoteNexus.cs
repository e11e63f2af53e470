using System.Reflection;
using Drarivel.Updates.Client.Mediator;
using Drarivel.Updates.Ipc.Commons;

// GrpcOutOfProcServer names this class Mediator.NodesRemoteNexus from inside
// Drarivel.Updates.Ipc.gRPC.Server, which finds it in Drarivel.Updates.Mediator.
namespace Drarivel.Updates.Mediator
{
    /// <summary>
    /// The server side of remote calls: runs them on the components of this host's mediator.
    /// </summary>
    public class NodesRemoteNexus : IRemoteNexus
    {
        public object CallMethod(Type targetInterface, MethodInfo methodInfo, object[] parameters)
        {
            return NodesMediator.Instance.Execute(targetInterface, methodInfo, parameters);
        }

        public void InvokeMethod(Type targetInterface, MethodInfo methodInfo, object[] parameters)
        {
            NodesMediator.Instance.Execute(targetInterface, methodInfo, parameters);
        }
    }
}
