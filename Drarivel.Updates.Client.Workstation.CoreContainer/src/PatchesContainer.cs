/*
 * Mounts the patches system in one pass: it initializes the NodesMediator singleton for the given
 * host with gRPC out-of-process client and server factories, registers each component interface
 * against the library that provides it and the host that runs it, then wakes all members with the
 * full SystemParameters. Initialization failures are rethrown as ContainerException, so no
 * registration runs when the mediator could not start, and all registrations come before WakeUp.
 */
using Drarivel.Updates.Client.Core.Interfaces;
using Drarivel.Updates.Client.Core.Interfaces.PatchInstallationFrontEnd;
using Drarivel.Updates.Client.Domain;
using Drarivel.Updates.Client.Domain.Exceptions;
using Drarivel.Updates.Client.Domain.Parameters;
using Drarivel.Updates.Client.Logger;
using Drarivel.Updates.Client.Mediator;
using Drarivel.Updates.Ipc.gRPC.Client;
using Drarivel.Updates.Ipc.gRPC.Server;
using System;

namespace Drarivel.Updates.Client.Workstation.CoreContainer
{
	/// <summary>
	/// Contains instructions to mount the Patches System into an application
	/// </summary>
	internal class PatchesContainer
	{
		/// <summary>
		/// Mounts the system, initializing components.
		/// </summary>
		/// <param name="parameters">Considerations taken into account to initialize components</param>
		public void Mount(SystemParameters parameters)
		{
			try
			{
				// Only parameters.Host is passed here; the other parameter groups reach the
				// components through WakeUp.
				NodesMediator.Initialize(parameters.Host, new GrpcOutOfProcClientFactory(), new GrpcOutOfProcServerFactory());
			}
			catch (IpcServerException ipcServerProcessException)
			{
				// IPC server failures get their own message; this catch must stay before the
				// general one below.
				throw new ContainerException("Imposible to initialize the IPC Server.", ipcServerProcessException);
			}
			catch (Exception exception)
			{
				throw new ContainerException("Unknown exception trying to initialize the 'mediator'.", exception);
			}


			//Registers the library (dll) components with the mediator, each under the host that runs it.
			NodesMediator.Instance.Register<IPatchProcessComponent>(HostType.Core, "Drarivel.Updates.Client.Core.dll");
			NodesMediator.Instance.Register<IReportingComponent>(HostType.Core, "Drarivel.Updates.Client.Nodes.Reporting.dll");
			NodesMediator.Instance.Register<IUserInteractionComponent>(HostType.Core, "Drarivel.Updates.Client.FrontEnd.UserInteractionWPF.dll");
			NodesMediator.Instance.Register<ICurrentInstallationComponent>(HostType.Core, "Drarivel.Updates.Client.FrontEnd.CurrentInstallation.dll");
			NodesMediator.Instance.Register<IPatchesProviderComponent>(HostType.Core, "Drarivel.Updates.Client.FrontEnd.PatchesProviderFS.dll");
			NodesMediator.Instance.Register<IPatchInstallationComponent>(HostType.Core, "Drarivel.Updates.Client.FrontEnd.PatchInstallation.dll");
			NodesMediator.Instance.Register<ICloudRetrieverComponent>(HostType.Core, "Drarivel.Updates.Client.Nodes.PortalRetriever.dll");

			// This is the only component registered for HostType.Engine rather than HostType.Core.
			NodesMediator.Instance.Register<IInstallPatchComponent>(HostType.Engine, "Drarivel.Updates.Client.Nodes.InstallPatch.dll");

			//Starts the system
			Log.Info("Waking up members.");
			// Runs after every Register call, with the complete parameter set.
			NodesMediator.Instance.WakeUp(parameters);

		}
	}
}
