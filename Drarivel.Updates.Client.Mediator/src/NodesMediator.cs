/*
 * Keeps one process-wide mediator that maps each component interface to a host kind and an
 * assembly file. Initialize must run first: it sets Instance and, in Process and Service hosts,
 * starts the IPC server whose NodesRemoteNexus calls back into Instance.Execute. WakeUp loads and
 * creates the components that belong in this process, then wakes them in two passes. Get returns a
 * created component, or, for one of another host, a dispatch proxy whose calls travel through a
 * remote nexus to Execute in that host's mediator.
 */
using System.Reflection;
using Drarivel.Updates.Client.Core.Interfaces;
using Drarivel.Updates.Client.Domain;
using Drarivel.Updates.Client.Domain.Exceptions;
using Drarivel.Updates.Client.Domain.Parameters;
using Drarivel.Updates.Client.Logger;
using Drarivel.Updates.Ipc.Commons;
using Drarivel.Updates.Mediator;

namespace Drarivel.Updates.Client.Mediator
{
    /// <summary>
    /// Creates, wakes and hands out the components. Components registered under Core run in every
    /// host; those under Engine run in-process in Engine, Process and Service hosts, and a Core host
    /// reaches them through the remote client.
    /// </summary>
    public class NodesMediator : IMediator
    {
        /// <summary>
        /// Calling Initialize again replaces Instance, and with it every registration and created
        /// component.
        /// </summary>
        public static NodesMediator Instance { get; private set; }

        private readonly HostParameters host;
        private readonly IRemoteClientFactory clientFactory;
        /// <summary>
        /// Keyed by interface type; a later Register of the same interface replaces the earlier
        /// entry.
        /// </summary>
        private readonly Dictionary<Type, (HostType HostType, string DllFileName)> registrations = new();
        private readonly Dictionary<Type, object> components = new();

        private NodesMediator(HostParameters host, IRemoteClientFactory clientFactory)
        {
            this.host = host;
            this.clientFactory = clientFactory;
        }

        public static void Initialize(HostParameters host, IRemoteClientFactory clientFactory, IRemoteServerFactory serverFactory)
        {
            Instance = new NodesMediator(host, clientFactory);

            if (host.Host == HostType.Process || host.Host == HostType.Service)
            {
                try
                {
                    // The server gets NodesRemoteNexus as the type that answers remote calls. The
                    // server object is not kept here.
                    serverFactory.CreateRemoteServer<NodesRemoteNexus>().Start(host.Host, host.TrustedUsersGroup);
                }
                catch (Exception exception)
                {
                    // Any failure to create or start the server is wrapped, so callers only need
                    // to catch IpcServerException.
                    throw new IpcServerException("Unable to start the IPC server.", exception);
                }
            }
        }

        public void Register<T>(HostType hostType, string dllFileName)
        {
            registrations[typeof(T)] = (hostType, dllFileName);
        }

        public void WakeUp(SystemParameters parameters)
        {
            // In a Core host only Core registrations are loaded; Engine ones stay in registrations
            // alone, for Get's proxy path.
            foreach (var registration in registrations.Where(r => IsInProcess(r.Value.HostType)))
            {
                var path = Path.Combine(AppContext.BaseDirectory, registration.Value.DllFileName);
                // A missing file is skipped, not fatal. Its registration still counts as
                // in-process, so Get later returns null for it rather than a proxy.
                if (!File.Exists(path))
                {
                    Log.Warn("Component {0} is not present ({1}), going on without it.", registration.Key.Name, registration.Value.DllFileName);
                    continue;
                }

                // First throws if no concrete class in the file implements the interface.
                // CreateInstance needs a public parameterless constructor. Nothing here catches
                // either failure, so it ends the whole WakeUp.
                var type = Assembly.LoadFrom(path).GetTypes()
                    .First(t => t.IsClass && !t.IsAbstract && registration.Key.IsAssignableFrom(t));
                components[registration.Key] = Activator.CreateInstance(type);
                Log.Info("Component {0} created from {1}.", registration.Key.Name, registration.Value.DllFileName);
            }

            // Created objects that do not implement IMediatorComponent are kept for Get but never
            // woken.
            var members = components.Values.OfType<IMediatorComponent>().Distinct().ToList();
            members.ForEach(c => c.WakeUp(this, parameters));
            // This second pass starts only after every WakeUp has returned, so each component can
            // rely on all the others already holding the mediator and parameters.
            members.ForEach(c => c.AllComponentsHaveWakenUp());
        }

        public T Get<T>() where T : class
        {
            if (components.TryGetValue(typeof(T), out var component))
            {
                return (T)component;
            }

            // Only registrations outside this process get a proxy. Every call builds a new proxy
            // and asks the factory for a new client; nothing is cached.
            if (registrations.TryGetValue(typeof(T), out var registration) && !IsInProcess(registration.HostType))
            {
                var proxy = DispatchProxy.Create<T, RemoteComponentProxy>();
                (proxy as RemoteComponentProxy).Attach(typeof(T), clientFactory.CreateRemoteClient(registration.HostType).RetrieveNexus());
                return proxy;
            }

            // Null for an interface never registered, and for an in-process one whose file was
            // missing.
            return null;
        }

        /// <summary>
        /// Runs the component method that a remote host asked for.
        /// </summary>
        internal object Execute(Type targetInterface, MethodInfo methodInfo, object[] parameters)
        {
            // Looks up by the exact interface the caller used, so only components created by this
            // host's WakeUp can be reached.
            if (!components.TryGetValue(targetInterface, out var component))
            {
                throw new InvalidOperationException($"The component {targetInterface.Name} is not running in this host.");
            }

            try
            {
                return methodInfo.Invoke(component, parameters);
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                // Unwraps the reflection wrapper, so the caller sees the component's own exception
                // type.
                throw exception.InnerException;
            }
        }

        private bool IsInProcess(HostType componentHost)
        {
            // Core host: a Core component gives true, an Engine component false, so it is reached
            // remotely. Engine, Process or Service host: always true.
            return componentHost == HostType.Core || host.Host != HostType.Core;
        }
    }

    /// <summary>
    /// Stands for a component of another host: every call goes through the remote nexus.
    /// </summary>
    public class RemoteComponentProxy : DispatchProxy
    {
        private Type targetInterface;
        private IRemoteNexus nexus;

        internal void Attach(Type targetInterface, IRemoteNexus nexus)
        {
            // Must run before the first call, or Invoke finds no nexus. Get does this right after
            // creating the proxy.
            this.targetInterface = targetInterface;
            this.nexus = nexus;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // Void methods use InvokeMethod and return nothing. The others use CallMethod, and
            // DispatchProxy converts its object result to the method's return type.
            if (targetMethod.ReturnType == typeof(void))
            {
                nexus.InvokeMethod(targetInterface, targetMethod, args);
                return null;
            }

            return nexus.CallMethod(targetInterface, targetMethod, args);
        }
    }
}
