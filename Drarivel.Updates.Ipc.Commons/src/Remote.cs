/*
 * Separates component calls from their transport. A client factory gives, per host kind, a client
 * whose nexus runs methods on the other side. A server factory starts a server that answers with a
 * nexus of the type it is given.
 */
using System.Reflection;
using Drarivel.Updates.Client.Domain;

namespace Drarivel.Updates.Ipc.Commons
{
    /// <summary>
    /// Runs a method of a component on the other side.
    /// </summary>
    public interface IRemoteNexus
    {
        object CallMethod(Type targetInterface, MethodInfo methodInfo, object[] parameters);
        /// <summary>
        /// For void methods; CallMethod is for those with a result, which it returns.
        /// </summary>
        void InvokeMethod(Type targetInterface, MethodInfo methodInfo, object[] parameters);
    }

    public interface IRemoteClient
    {
        IRemoteNexus RetrieveNexus();
    }

    public interface IRemoteClientFactory
    {
        IRemoteClient CreateRemoteClient(HostType hostType);
    }

    public interface IRemoteServer
    {
        void Start(HostType hostType, string usersGroup);
        void Stop();
    }

    public interface IRemoteServerFactory
    {
        IRemoteServer CreateRemoteServer<TNexus>() where TNexus : IRemoteNexus;
    }
}
