using Drarivel.Updates.Client.Domain;
using Drarivel.Updates.Client.Domain.Exceptions;
using Drarivel.Updates.Client.Domain.Parameters;
using Drarivel.Updates.Client.Logger;
using System;
using System.Collections.Generic;

namespace Drarivel.Updates.Client.Workstation.CoreContainer
{
	/// <summary>
	/// Represents the main container class for the patch update system, responsible for initializing and managing system parameters.
	/// </summary>
	public class CoreContainer
	{
		/// <summary>
		///  Main Window title for the Patches system UI
		/// </summary>
		public const string MainWindowTitle = "Selrofen DRARIVEL Workstation Updates";

		/// <summary>
		/// Gets the current host type for the application.
		/// </summary>
		public HostType CurrentHost { get;}

		/// <summary>
		/// Initializes a new instance of the <see cref="CoreContainer"/> class.
		/// </summary>
		/// <param name="hostType">The type of host on which the application is running.</param>
		public CoreContainer(HostType hostType)
		{
			this.CurrentHost = hostType;
		}

		/// <summary>
		/// Mounts the container with the given parameters and initializes components for the desktop installation.
		/// </summary>
		/// <param name="workstationInstallationUpgradeCode">The upgrade code for the installation.</param>
		/// <param name="workstationInstallationProductCode">The product code for the installation.</param>
		/// <param name="installationSubFolder">The subfolder where installation files are located.</param>
		/// <param name="trustedUsersGroup">The group name for trusted users.</param>
		/// <param name="restApiHost">The URL of the REST API host for cloud communication.</param>
		/// <param name="checkForUpdatesInMinutes">The interval in minutes to check for updates from the cloud service.</param>
		public void Mount(Guid workstationInstallationUpgradeCode, Guid workstationInstallationProductCode,
			string installationSubFolder, string trustedUsersGroup, string restApiHost, int checkForUpdatesInMinutes)
		{
			Log.Info("Preparing information in order to mount the container.");
			Log.Info("WorkstationInstallationUpgradeCode: {0}", workstationInstallationUpgradeCode);
			Log.Info("WorkstationInstallationProductCode: {0}", workstationInstallationProductCode);
			Log.Info("InstallationSubFolder: {0}", installationSubFolder);

			// Values are passed on unchecked, so a zero or negative check interval or a null group
			// or host address reaches the components as given. The two registry paths sit under
			// HKEY_CURRENT_USER, so they point to per-user keys.
			SystemParameters parameters = new SystemParameters()
			{
				Host = new HostParameters()
				{
					Host = this.CurrentHost,
					TrustedUsersGroup = trustedUsersGroup
				},
				CurrentInstallation = new CurrentInstallationParameters()
				{
					InstallationProductCode = workstationInstallationProductCode,
					InstallationUpgradeCode = workstationInstallationUpgradeCode,
					InstallationSubFolder = installationSubFolder,
					AdditionalRegistryKeys = new Dictionary<string, string>()
					{
						{ "SystemDatabase", @"HKEY_CURRENT_USER\Software\DRARIVEL\NT NonProfit Series\FundAccounting\Database\SysDB" },
						{ "SystemDatabaseServer", @"HKEY_CURRENT_USER\Software\DRARIVEL\NT NonProfit Series\FundAccounting\Database\SysDBSvr" }
					}
				},
				PatchesProvider = new PatchesProviderParameters(),
				UserInteraction = new UserInteractionParameters()
				{
					ApplicationName = "Selrofen DRARIVEL Workstation",
					MainWindowTitle = CoreContainer.MainWindowTitle
				},
				Cloud = new CloudParameters()
				{
					RestApiHost = restApiHost,
					ApplicationName = "Selrofen DRARIVEL Workstation",
					CheckForUpdatesInMinutes = checkForUpdatesInMinutes
				},
			};

			Log.Info("Mounting container.");
			try
			{
				// PatchesContainer keeps no state of its own, so each call to Mount initializes
				// the static NodesMediator again.
				PatchesContainer container = new PatchesContainer();
				container.Mount(parameters);
			}
			catch (Exception ex)
			{
				string message = "There was an unknown error trying to start the container.";
				Log.Error(ex, message);
				// Every failure, including a ContainerException already raised by
				// PatchesContainer, is wrapped once more in a ContainerException with this generic
				// message, so the specific message survives only as the inner exception.
				throw new ContainerException(message, ex);
			}

			// Reached only if every registration and the wake-up returned without throwing.
			Log.Info("All members had been mounted successfully.");
		}
	}
}
