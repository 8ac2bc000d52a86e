/*
 * Provides services that several plugins share: plugin metadata, applying deployment settings,
 * falling back to the Consumer sub-client type, and deciding source type and auto-upgrade.
 * OnStartPlugin gets the shared service provider, fills the helper fields, then sets and discards
 * a start event. Each public operation first waits up to 30 seconds on that event so it does not
 * run before the fields are filled. Sibling plugins such as the Central Data Store, scheduler and
 * notification manager are looked up again on every property read through the stored resolver.
 * When HandleSubClientChangeAsync decides a restart is needed, a background task clears local data
 * and restarts the SupportAssist service.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.ActiveDirectory;
using Torritix.SupportAssist.Client.DomainModel.Deployment;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading;
using System.Threading.Tasks;
using static Torritix.SupportAssist.Client.Utilities.ExtensionUtility;
namespace Torritix.SupportAssist.Client.Plugin.Shared
{
    /// <summary>
    /// Registers the class with the plugin framework under the constants below, limits it to
    /// Windows, and declares a dependency on another plugin identified by GUID at version 1.0.
    /// </summary>
    [Plugin(PluginId, PluginName, Version = PluginVersion)]
    [Descriptor(Description = PluginDesc)]
    [Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    [PublishedInterface(typeof(ISharedPlugin))]
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    [PluginRequires(Id = "{7c9e6679-7425-40de-944b-e07fc1f90ae7}", Version = "1.0")]
    public class SharedPluginManager : ISharedPlugin
    {
        /// <summary>
        /// Holds the instance of logger to use in this class.
        /// </summary>
        private static readonly ILogger logger = LogManager.GetLogger(typeof(SharedPluginManager));

        /// <summary>
        /// Holds the human readable name of the plugin.
        /// </summary>
        private const string PluginName = "Shared Plugin";

        /// <summary>
        /// Holds the plugin version number.
        /// </summary>
        private const string PluginVersion = "1.0";

        /// <summary>
        /// Holds the plugin ID. Must conform with GUID format.
        /// </summary>
        private const string PluginId = "{7c6c3089-0da1-4e09-aa4f-c4824c90cd73}";

        /// <summary>
        /// Holds the plugin description.
        /// </summary>
        private const string PluginDesc = "Plugin shared across other plugins";

        /// <summary>
        /// Holds the plugin publisher's name.
        /// </summary>
        private const string PublisherCompany = "Torritix Inc.";

        /// <summary>
        /// Holds the support URL.
        /// </summary>
        private const string PublisherWebsite = "https://torritix.com";

        /// <summary>
        /// Holds the help and support information.
        /// </summary>
        private const string PublisherSupport = "SupportAssist Client";

        /// <summary>
        /// Static, so the agent passed to the most recently constructed instance is the one every
        /// instance uses for its plugin lookups.
        /// </summary>
        public static IAgent Agent { get; private set; }

        /// <summary>
        /// Manages operations on Central Data Store.
        /// </summary>
        public ICentralDataStore? CentralDataStore => _pluginResolver.GetInternalPlugin(Agent, typeof(ICentralDataStore)) as ICentralDataStore;

        /// <summary>
        /// Manages periodic/daily task scheduling operations for Support Assist.
        /// </summary>
        public IScheduler? Scheduler => _pluginResolver.GetInternalPlugin(Agent, typeof(IScheduler)) as IScheduler;

        /// <summary>
        /// Manages operations on Ui Plugin
        /// </summary>
        public IUIPlugin? UiPlugin => _pluginResolver.GetInternalPlugin(Agent, typeof(IUIPlugin)) as IUIPlugin;

        /// <summary>
        /// Manages creation and updates of the notifications
        /// </summary>
        public INotificationManager? NotificationManager => _pluginResolver.GetInternalPlugin(Agent, typeof(INotificationManager)) as INotificationManager;

        /// <summary>
        /// Manages operations on SupportAssist Remediation.
        /// </summary>
        public ISupportAssistRemediationManager? SupportAssistRemediationManager => _pluginResolver.GetInternalPlugin(Agent, typeof(ISupportAssistRemediationManager)) as ISupportAssistRemediationManager;

        /// <summary>
        /// Like the properties above, each read resolves the plugin again and yields null when the
        /// result is not an IIotPlugin. All of these properties depend on _pluginResolver, which is
        /// assigned only in OnStartPlugin.
        /// </summary>
        public IIotPlugin? IotManager => _pluginResolver.GetInternalPlugin(Agent, typeof(IIotPlugin)) as IIotPlugin;

        /// <summary>
        /// These helper fields stay null until OnStartPlugin copies them from the shared service
        /// provider.
        /// </summary>
        private ICertificateUtility _certificateUtility;
        private IDeploymentSettingsHelper _deploymentHelper;
        private IPluginResolver _pluginResolver;
        private IRegistryUtility _registryUtility;
        private IServiceWindowLauncher _serviceWindowLauncher;
        /// <summary>
        /// To wait till plugin start and initialise the variables.
        /// </summary>
        private ManualResetEvent? _pluginStartEvent = new(false);

        /// <summary>
        /// Constructor for SharedPluginManager class.
        /// </summary>
        public SharedPluginManager(IAgent agent)
        {
            // Every construction overwrites the static Agent.
            Agent = agent;
        }

        /// <summary>
        /// Retrieves the metadata from plugin class.
        /// </summary>
        /// <returns>Plugin details and meta data.</returns>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            // The API version reuses the plugin version string, and the plugin always reports
            // itself as enabled.
            return new AgentPluginInfo
            {
                PluginName = PluginName,
                PluginGuid = new Guid(PluginId),
                PluginVersion = PluginVersion,
                PluginDescription = PluginDesc,
                PluginApiVersion = PluginVersion,
                PluginEnabled = true
            };
        }

        /// <summary>
        /// Gets the service type.
        /// </summary>
        public Task<EServiceType> GetServiceTypeAsync()
        {
            // The constant is produced on a thread-pool task, and callers always receive
            // SupportAssistMaintenance.
            return Task.Run(() => { return EServiceType.SupportAssistMaintenance; });
        }

        /// <summary>
        /// Notify method of IAgentPlugin interface.
        /// </summary>
        public Task NotifyAsync(BaseCommand eventMessage)
        {
            // Commands are ignored; the completed task lets callers await this call with no
            // effect.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Notify method of IAgentPlugin interface.
        /// </summary>
        public Task NotifyAsync(MessageResponse eventMessage)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Starts the plugin when the agent broadcasts the startup message.
        /// </summary>
        public void OnStartPlugin()
        {
            logger.Info($"Plugin starting for : {PluginName}");

            var pluginResolver = new PluginResolver();
            // Register returns the cached provider if one was already built, so repeated starts
            // get the same singleton helpers.
            var serviceProvider = SharedPluginDependencyResolver.Instance.Register(Agent, pluginResolver);
            _certificateUtility = serviceProvider.GetService<ICertificateUtility>();
            _deploymentHelper = serviceProvider.GetService<IDeploymentSettingsHelper>();
            _registryUtility = serviceProvider.GetService<IRegistryUtility>();
            // From here on the plugin properties resolve through the container's PluginResolver,
            // not the local one created above.
            _pluginResolver = serviceProvider.GetService<IPluginResolver>();
            _serviceWindowLauncher = serviceProvider.GetService<IServiceWindowLauncher>();

            // Setting the event releases any operation blocked in WaitOne. The event is then
            // disposed and set to null, so later calls skip the wait through the null-conditional.
            _pluginStartEvent?.Set();
            logger.Info($"Plugin Started : {PluginName}");

            _pluginStartEvent?.Dispose();
            _pluginStartEvent = null;
        }

        /// <summary>
        /// Stops the plugin.
        /// </summary>
        public void OnStopPlugin()
        {
            logger.Info($"Plugin stopped for : {PluginName}");
        }

        public async Task<DeploymentStatus> ApplyDeploymentSettingsAsync(MstDeploymentSettings? settings, EDeploymentMode deploymentMode)
        {
            DeploymentStatus deploymentStatus;
            try
            {
                // Waits at most 30 * 1000 = 30000 ms for startup; if the wait times out, the call
                // goes on with whatever _deploymentHelper holds at that moment.
                _pluginStartEvent?.WaitOne(30 * 1000);
                deploymentStatus = await _deploymentHelper.ApplyDeploymentSettingsAsync(settings, deploymentMode);
            }
            catch (Exception ex)
            {
                // Any failure, including one raised by the helper, is logged and replaced by a
                // newly constructed DeploymentStatus instead of being rethrown.
                logger.Error($"Error while applying deployment configuration : {ex.Message}");
                deploymentStatus = new();
            }
            return deploymentStatus;
        }

        public async Task HandleSubClientChangeAsync(DeploymentStatus deploymentStatus)
        {
            // Wait for plugin to be ready
            _pluginStartEvent?.WaitOne(30 * 1000);

            // The restart flag starts from the deployment result. If the deployment failed, it is
            // replaced by the result of saving the Consumer sub-client type.
            bool shouldRestartService = deploymentStatus.IsServiceRestartRequired;
            //Set Subclient type to Consumer
            if (!deploymentStatus.IsDeployed)
            {
                logger.Error($"Deployment of MST/ADMX failed. Setting SubClientType : {EProjectType.Consumer} | {ERegistryKey.MstPresent} : {false}");
                // MstPresent is written as the string False through the overload whose third
                // argument is passed as null.
                _registryUtility.SetPropertyValue(Enum.GetName(typeof(ERegistryKey), ERegistryKey.MstPresent), false.ToString(), null);
                shouldRestartService = await CentralDataStore.SaveSubClientTypeAsync(EProjectType.Consumer.ToString());
            }
            else
            {
                logger.Info("Deployment of MST/ADMX successful");
            }

            if (shouldRestartService)
            {
                // The restart runs on the thread pool and is not awaited, so this method returns
                // before the cleanup and restart have finished.
                _ = Task.Run(async () =>
                {
                    await InitiateServiceRestartAsync();
                });
            }
        }

        /// <summary>
        /// Updates Source Type
        /// </summary>
        public async Task UpdateSourceTypeAsync()
        {
            try
            {
                _pluginStartEvent?.WaitOne(30 * 1000);
                logger.Info($"Updating Source Type.");
                string appSettingSourceValue = await CentralDataStore.GetAppSettingsValueAsync(EAppSetting.Source);

                // With ignoreCase true, Enum.TryParse matches names in any letter case and also
                // accepts numeric strings. Any value that parses counts as already set, and the
                // registry is then not read.
                if (Enum.TryParse(appSettingSourceValue, true, out ESourceType appSettingSourceType))
                {
                    logger.Info("Source value is already set to : " + appSettingSourceValue + ".");
                    return;
                }

                // The registry Source value is consulted only when the stored app setting is
                // missing or does not parse.
                var registrySourceType = _registryUtility.GetPropertyValue(Enum.GetName(typeof(ERegistryKey), ERegistryKey.Source));
                if (!Enum.TryParse(registrySourceType, true, out ESourceType sourceType))
                {
                    logger.Warning("Invalid source type : " + registrySourceType + " is specified.");
                    return;
                }

                // The parsed enum's name is saved, so a registry value that differs only in letter
                // case is stored in the enum's declared casing.
                await CentralDataStore.SaveAppSettingValueAsync(EAppSetting.Source, sourceType.ToString());
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, and the stored source type stays as it was.
                logger.Error("Error occurred during UpdateSourceTypeAsync  " + ex.Message);
            }
        }

        public async Task<bool> IsAutoUpgradeAllowedAsync()
        {
            // Starts as true, so every non-Commercial install is allowed. An exception thrown
            // before either branch reassigns the value also yields true.
            bool isAutoUpgradeAllowed = true;

            try
            {
                _pluginStartEvent?.WaitOne(30 * 1000);

                var installDetails = await CentralDataStore.GetInstallDetailsAsync();
                EProjectType projectType = installDetails.ProjectType;
                logger.Debug($"ProjectType value is: {projectType}");

                if (projectType == EProjectType.Commercial)
                {
                    var registrationDetails = await CentralDataStore.GetRegistrationDetailsAsync();
                    var mstDeploymentStatus = await CentralDataStore.GetDeploymentDetailsAsync(EAppSetting.MstDeploymentStatus);
                    // An anonymous registration with no recorded MST deployment status counts as
                    // an unconfigured asset, which the failure flag decides. A null registration,
                    // or any recorded status, goes to the stored preference instead.
                    if (registrationDetails?.IsAnonymousRegistration == true && string.IsNullOrEmpty(mstDeploymentStatus))
                    {
                        isAutoUpgradeAllowed = await IsAutoUpgradeAllowedForUnconfiguredAssetsAsync();
                    }
                    else
                    {
                        var autoUpgradeValue = await CentralDataStore.GetPreferenceValueAsync(EPreference.AutoDownloadUpdate);
                        // The AutoDownloadUpdate preference is converted with false passed as the
                        // fallback argument of GetBoolValueFromString.
                        isAutoUpgradeAllowed = GetBoolValueFromString(autoUpgradeValue, false);
                        logger.Info($"Is Auto upgrade allowed based on Preference: {isAutoUpgradeAllowed}");
                    }
                }

                return isAutoUpgradeAllowed;
            }
            catch (Exception ex)
            {
                logger.Error($"Error in IsAutoUpgradeAllowedAsync: {ex.Message}");
                return isAutoUpgradeAllowed;
            }
        }
        /// <summary>
        /// Clears local state in a fixed order: notifications, remediation notifications, contact
        /// details when the sub-client is Commercial, scheduled tasks, cases and IoT commands, then
        /// closes the UI and writes flags. The restart call comes last so that all of this finishes
        /// first. An exception at any step ends the sequence there, before the restart.
        /// </summary>
        private async Task InitiateServiceRestartAsync()
        {
            logger.Info("Setting MstPresent value: False");
            // This write uses the two-argument overload and the upper-cased string FALSE.
            _registryUtility.SetPropertyValue(Enum.GetName(typeof(ERegistryKey), ERegistryKey.MstPresent), false.ToString().ToUpperInvariant());
            await NotificationManager.DeleteAllNotificationsAsync();
            await SupportAssistRemediationManager.DeleteAllRemediationNotificationsAsync();
            var subClientType = await CentralDataStore.GetSubClientTypeAsync();
            // The type is read after any save made by HandleSubClientChangeAsync, so once it has
            // switched to Consumer the contact details are kept.
            if (subClientType == EProjectType.Commercial)
            {
                logger.Info("Deleting contact details as SubClientType is Commercial");
                await CentralDataStore.DeleteContactAsync();
            }
            await Scheduler.DeleteAllAsync();
            await CentralDataStore.DeleteAllCasesAsync();
            await IotManager.DeleteAllCommandsAsync();
            await UiPlugin.CloseUIAsync();
            // Both flags are stored as upper-cased TRUE or FALSE strings, in the registry and in
            // the app settings respectively.
            _registryUtility.SetPropertyValue(Enum.GetName(typeof(ERegistryKey), ERegistryKey.DeleteRegistrationData), true.ToString().ToUpperInvariant());
            await CentralDataStore.SaveAppSettingValueAsync(EAppSetting.ProactiveCollectionStatus, false.ToString().ToUpperInvariant());
            // Runs only after every awaited cleanup step above has completed, using the
            // certificate and window-launcher helpers filled in at startup.
            AgentServiceUtility.DoSupportAssistServiceRestart(_certificateUtility, _serviceWindowLauncher);
        }

        /// <summary>
        /// Returns the inverse of the AnyMstDeploymentStatusFailure flag, so a recorded failure
        /// blocks auto-upgrade. The flag is converted with false passed as the fallback argument.
        /// </summary>
        private async Task<bool> IsAutoUpgradeAllowedForUnconfiguredAssetsAsync()
        {
            var deploymentStatusString = await CentralDataStore.GetDeploymentDetailsAsync(EAppSetting.AnyMstDeploymentStatusFailure);
            bool deploymentStatus = GetBoolValueFromString(deploymentStatusString, false);
            logger.Info($"Any deployment config update failures exist for unconfigured system: {deploymentStatus}");
            return !deploymentStatus;
        }
    }
}
