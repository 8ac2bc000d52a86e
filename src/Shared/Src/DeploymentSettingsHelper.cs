/*
 * Applies deployment settings to the agent for the given deployment mode.
 * ApplyDeploymentSettingsAsync resolves the registration plugin and checks whether the same key is
 * being re-applied. If it is not, the method persists proxy, revocation, CRM, source, symmetric
 * key, policy and device group values through the central data store, then may upload collections,
 * deregister and register. Each plugin is looked up through the resolver on every property access,
 * so no plugin instance is kept between calls. Most private Save helpers catch their own
 * exceptions and report through the logger and installation-state log, while the caller decides
 * from their boolean results whether to stop.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.AddLogger;
using Torritix.SupportAssist.Client.DomainModel.ActiveDirectory;
using Torritix.SupportAssist.Client.DomainModel.Deployment;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.GPO;
using Torritix.SupportAssist.Client.Utilities.StateLogger;
using CertificateUtility = Torritix.SupportAssist.Client.SecurityHelper.CertificateUtility;

namespace Torritix.SupportAssist.Client.Plugin.Shared
{
    /// <summary>
    /// Responsible for applying deployment settings
    /// </summary>
    public class DeploymentSettingsHelper : IDeploymentSettingsHelper
    {
        // Logger
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DeploymentSettingsHelper));

        /// <summary>
        /// Plugin resolver for dependency injection
        /// </summary>
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// GPO registry reader
        /// </summary>
        private readonly IGpoRegistryReader _gpoRegistryReader;

        /// <summary>
        /// System state logger
        /// </summary>
        private readonly ISystemStateLogger _systemStateLogger;

        /// <summary>
        /// Central Data Store plugin instance
        /// </summary>
        public ICentralDataStore CentralDataStore => _pluginResolver.GetInternalPlugin(SharedPluginManager.Agent, typeof(ICentralDataStore)) as ICentralDataStore;

        /// <summary>
        /// Warranty plugin instance
        /// </summary>
        public IWarranty Warranty => _pluginResolver.GetInternalPlugin(SharedPluginManager.Agent, typeof(IWarranty)) as IWarranty;

        /// <summary>
        /// Registration plugin instance
        /// </summary>
        public IRegistrationManager Registration
        {
            // Each get blocks the caller until the registration plugin reports itself enabled or
            // the retry budget runs out, and every get repeats the whole wait.
            // ApplyDeploymentSettingsAsync therefore reads it once into a local.
            get
            {
                // The resolver call is retried under a policy configured with 60 attempts and an
                // interval of 5000. GetAsyncResult waits synchronously for the outcome, which may
                // still be a null or disabled plugin.
                var registrationManager = RetryPolicyManager.ExecuteAsync(() => _pluginResolver.GetInternalPlugin(SharedPluginManager.Agent, typeof(IRegistrationManager)) as IRegistrationManager, retryOptions =>
                {
                    retryOptions.RetryWhen((plugin, retryCount) =>
                    {
                        // A null result, or one whose plugin info is not enabled, counts as not
                        // booted. Returning true from this predicate asks the policy for another
                        // attempt.
                        bool isBootCompleted = plugin is not null && plugin.GetAgentPluginInfo().PluginEnabled;
                        Logger.Debug($"Is Registration Plugin Running : {isBootCompleted}");
                        return !isBootCompleted;
                    })
                        .SetRetryInterval(5000)
                        .RetryAttempts(60);
                }).GetAsyncResult();

                // The boot condition is checked again because the value handed back after the
                // retries may still fail it.
                if (registrationManager is not null && registrationManager.GetAgentPluginInfo().PluginEnabled)
                {
                    return registrationManager;
                }

                Logger.Error("Failed to load registration plugin.");
                // Null tells ApplyDeploymentSettingsAsync to stop before any setting is written.
                return null;
            }
        }

        /// <summary>
        /// MyAccount plugin instance
        /// </summary>
        public IMyAccount MyAccount => _pluginResolver.GetInternalPlugin(SharedPluginManager.Agent, typeof(IMyAccount)) as IMyAccount;

        /// <summary>
        /// The as cast yields null when the resolver returns nothing or a different type, and
        /// DoCollectionUploadAsync checks for that null.
        /// </summary>
        public IFileUpload FileUpload => _pluginResolver.GetInternalPlugin(SharedPluginManager.Agent, typeof(IFileUpload)) as IFileUpload;

        /// <summary>
        /// Custom constructor
        /// </summary>
        /// <param name="pluginResolver">Plugin resolver</param>
        /// <param name="gpoRegistryReader">Instance of GPO registry reader</param>
        /// <param name="systemStateLogger">Instance of System State Logger</param>
        public DeploymentSettingsHelper(IPluginResolver pluginResolver, IGpoRegistryReader gpoRegistryReader, ISystemStateLogger systemStateLogger)
        {
            // Only the dependencies are stored here; plugins are looked up lazily by the
            // properties above.
            _pluginResolver = pluginResolver;
            _gpoRegistryReader = gpoRegistryReader;
            _systemStateLogger = systemStateLogger;
        }

        /// <summary>
        /// Applies the deployment settings
        /// </summary>
        /// <param name="settings">Deployment settings</param>
        /// <param name="deploymentMode">Current deployment mode</param>
        /// <returns>Deployment status</returns>
        public async Task<DeploymentStatus> ApplyDeploymentSettingsAsync(MstDeploymentSettings settings, EDeploymentMode deploymentMode)
        {
            // The same instance is returned on every path, including after the catch, so flags set
            // before an exception are still reported.
            var status = new DeploymentStatus();
            try
            {
                // A null settings object stops the flow before any plugin is resolved.
                if (settings is null)
                {
                    Logger.Error("DeploymentSettings is null");
                    return status;
                }

                // Read once because each Registration get can wait through the full retry loop.
                var registrationManager = Registration;
                if (registrationManager is null)
                {
                    Logger.Error("Registration Plugin could not be loaded. Registration will not be attempted.");
                    // Records the skipped registration in the installation-state log and, unless a
                    // consumer logger is in use, flags a debug log upload.
                    LogInstallationState(InstallerConstants.RegistrationDidNotAttemptedDuetoInternalError, SystemStateLogLevel.WARN);
                    ScheduleToUploadDebugLogOnDeploymentFailure();
                    return status;
                }

                // Re-apply path, taken when the device is registered and either the key matches or
                // a pending-changes flag is set. Only proxy, CRM and source are refreshed, the
                // stored symmetric key is deleted, and a version update replaces the full flow. No
                // restart is reported.
                if (await IsMstSameSymmetricKeyReAppliedAsync(settings))
                {
                    SaveProxyDetails(settings);
                    SaveCRMDetails(settings);
                    SaveSourceDetails(settings);

                    Logger.Info("Deleting symmetric key");
                    await CentralDataStore.DeleteDeploymentDetailsAsync(EAppSetting.SymmetricKey);

                    await registrationManager.UpdateVersionAsync();

                    status.IsDeployed = true;
                    status.IsServiceRestartRequired = false;
                    LogInstallationState(InstallerConstants.MstRedeploySuccessfully, SystemStateLogLevel.INFO);
                    return status;
                }

                // Read before deregistration so that DoCollectionUploadAsync and
                // DoDeregisterDeviceAsync both see the registration ID that existed before this
                // run, even after it is deleted from the store.
                var registrationDetails = await CentralDataStore.GetRegistrationDetailsAsync();
                if (deploymentMode == EDeploymentMode.MDM)
                {
                    // In MDM mode, a registered device needs ValidatePolicyId to accept the policy
                    // GUID, while an unregistered device skips the check. A rejected policy
                    // returns without writing any setting or installation state.
                    if (!string.IsNullOrEmpty(registrationDetails?.RegistrationId) && !ValidatePolicyId(settings.PolicyGuid))
                    {
                        return status;
                    }
                }

                // Proxy failure stops the flow. Nothing has been written on this path yet, so the
                // store keeps its earlier settings.
                if (!SaveProxyDetails(settings))
                {
                    Logger.Error("Failed to save the proxy details");
                    LogInstallationState(InstallerConstants.UnabletoGetProxyInfo, SystemStateLogLevel.WARN);
                    ScheduleToUploadDebugLogOnDeploymentFailure();
                    return status;
                }

                Logger.Info("Proxy Details have been saved successfully.");
                Logger.Debug($"CanSkipRevocationCheck: {settings.SaCanSkipRevocationCheck}");

                // Save the revocation check setting from mst file
                bool canSkipRevocationCheck = bool.TryParse(settings.SaCanSkipRevocationCheck, out bool canSkipRevocationCheckResult) && canSkipRevocationCheckResult;
                // Example: "True" or "true" gives true, while "yes", empty or null fail TryParse
                // and give false. The result is set on the static CertificateUtility flag for this
                // process and also persisted as text.
                CertificateUtility.CanSkipRevocationCheck = canSkipRevocationCheck;
                await CentralDataStore.SaveDeploymentDetailsAsync(EAppSetting.SkipRevocationCheck, canSkipRevocationCheck.ToString());
                SaveCRMDetails(settings);
                SaveSourceDetails(settings);
                // InstallOutsideDefinedRange is reset to false on every full apply.
                await CentralDataStore.SaveDeploymentDetailsAsync(EAppSetting.InstallOutsideDefinedRange, false.ToString());

                // A missing key returns status without IsDeployed being set, even though proxy,
                // revocation, CRM and source values were already saved above.
                if (!SaveSymmetricKey(settings))
                {
                    Logger.Error("SymmetricKey is not present.");
                    return status;
                }

                // The sub client type drives three later decisions: collection upload,
                // deregistration, and whether a service restart is reported.
                var subClientType = await CentralDataStore.GetSubClientTypeAsync();

                // The upload runs before deregistration, while the registration ID read above is
                // still in the store.
                await DoCollectionUploadAsync(registrationDetails, subClientType);

                await DoDeregisterDeviceAsync(registrationManager, registrationDetails, subClientType);

                // Set project type as MSP
                await CentralDataStore.SaveAppSettingValueAsync(EAppSetting.ProjectType, EProjectType.MSP.ToString());

                // Save the deployment mode as MDM or ADS
                Logger.Info($"Saving deployment mode as {deploymentMode}.");
                await CentralDataStore.SaveDeploymentDetailsAsync(EAppSetting.DeploymentMode, deploymentMode.ToString());

                // Returns an empty string when no group policy settings are found in the registry,
                // and that empty value is then stored as LastGroupPolicyID.
                var policyId = GetPolicyIdFromRegistry();
                Logger.Info($"Saving last group policy ID as {policyId}.");
                await CentralDataStore.SaveDeploymentDetailsAsync(EAppSetting.LastGroupPolicyID, policyId);

                Logger.Debug($"Saving MST policy ID: {settings.PolicyGuid}");
                await CentralDataStore.SaveDeploymentDetailsAsync(EAppSetting.MstPolicyGuid, settings.PolicyGuid);

                // Set the deployment type as MST
                await CentralDataStore.SaveDeploymentDetailsAsync(EAppSetting.DeploymentType, EDeploymentType.MST.ToString());
                LogInstallationState(InstallerConstants.DeploymentSettingSavedSuccessfully, SystemStateLogLevel.INFO);

                // A blank group name in the new settings deletes any earlier stored name.
                SaveDeviceGroupName(settings);

                // Stored contact data is removed on every full apply.
                await CentralDataStore.DeleteContactAsync();

                // Call warranty if warranty status is not found
                var warrantyDetails = await CentralDataStore.GetWarrantyAsync();
                // Null warranty details short-circuit to false through ?? so no call is made. Only
                // a NotFound status triggers the blocking warranty request.
                if (warrantyDetails?.Status.Equals(EWarrantyStatus.NotFound) ?? false)
                {
                    Logger.Info("Making warranty call after MST save.");
                    Warranty.GetWarrantyAsync(true).GetAsyncResult();
                }

                // set server setting updated as true when MST policy applied successfully to fetch the new policy after MST policy applied
                await CentralDataStore.SaveAppSettingValueAsync(EAppSetting.ServerSettingUpdated, EServerSettingUpdated.True.ToString());
                // Logged before registration is attempted, so it appears even if
                // DoDeviceRegistrationAsync later throws.
                LogInstallationState(InstallerConstants.RegistrationAttemptedAfterSuccessfulDeploymentSettingSave, SystemStateLogLevel.INFO);

                status.IsDeployed = true;
                // A restart is reported only for the sub client type that also triggers the upload
                // and deregistration above. DoDeviceRegistrationAsync reads this flag to decide
                // whether to register now.
                status.IsServiceRestartRequired = subClientType == EProjectType.TORRITIX;

                await DoDeviceRegistrationAsync(registrationManager, status.IsServiceRestartRequired);
            }
            catch (Exception ex)
            {
                // Any exception ends the flow here. Flags already set, such as IsDeployed before a
                // failing registration call, are still returned.
                Logger.Error("Error occurred while applying the deployment settings : " + ex.Message);
            }
            finally
            {
                // Runs on every path, including early returns, so each call leaves one summary
                // line.
                Logger.Info($"Is MST applied: {status.IsDeployed} | Required SupportAssist service restart: {status.IsServiceRestartRequired}");
            }
            return status;
        }

        /// <summary>
        /// Save symmetricKey
        /// </summary>
        /// <param name="mstDeploymentSettings">MST deployment settings</param>
        private bool SaveSymmetricKey(MstDeploymentSettings mstDeploymentSettings)
        {
            try
            {
                // Null settings and an empty key both fall through to the error path below.
                if (!string.IsNullOrEmpty(mstDeploymentSettings?.SymmetricKey))
                {
                    CentralDataStore.SaveDeploymentDetailsAsync(EAppSetting.SymmetricKey, mstDeploymentSettings.SymmetricKey, true).GetAsyncResult();
                    Logger.Info("SymmetricKey has been saved successfully.");
                    LogInstallationState(InstallerConstants.SymmetrickKeySavedSucessfully, SystemStateLogLevel.INFO);
                    // The PendingKeyMigration entry is removed only after a new key was stored.
                    CentralDataStore.DeleteDeploymentDetailsAsync(EAppSetting.PendingKeyMigration).GetAsyncResult();
                    return true;
                }

                Logger.Error("SymmetricKey is not present.");
                // The registry-state record carries the missing-key code and the device name. The
                // name is null when no device details exist.
                var deviceDetails = CentralDataStore.GetDeviceDetailsAsync().GetAsyncResult();
                var registryStateInfo = new RegistryStateInfo
                {
                    StatusCode = RegistrationConstants.SymmetricKeyIsMissing.Code + " : " + RegistrationConstants.SymmetricKeyIsMissing.Description,
                    Time = DateTime.Now,
                    InstanceID = deviceDetails?.DeviceName
                };

                CentralDataStore.SaveRegistrationErrorAsync(new RegistrationError
                {
                    ErrorCode = RegistrationConstants.RefreshTokenNotExist.Code,
                    ErrorMessage = RegistrationConstants.RefreshTokenNotExist.Description
                });
                // This goes to the registry-state log, separate from the installer-state entries
                // written by LogInstallationState.
                _systemStateLogger.LogRegistryState(JsonSerializer.Serialize(registryStateInfo), LogOwners.SupportAssist, SystemStateLogLevel.WARN);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while reading the Symmetric Key : " + ex.Message);
                LogInstallationState(InstallerConstants.UnableToReadSymmetrickKeyFromMst, SystemStateLogLevel.WARN);
            }

            // Reached both when the key is missing and when saving throws.
            return false;
        }

        /// <summary>
        /// Save device group name
        /// </summary>
        /// <param name="mstDeploymentSettings">MST deployment settings</param>
        private void SaveDeviceGroupName(MstDeploymentSettings mstDeploymentSettings)
        {
            try
            {
                // Callers pass settings that ApplyDeploymentSettingsAsync has already checked for
                // null.
                string deviceGroupName = mstDeploymentSettings.SaDeviceGroupName;
                // Whitespace-only names count as missing; for example, "  " deletes the stored
                // name.
                if (!string.IsNullOrWhiteSpace(deviceGroupName))
                {
                    // Saving DeviceGroupName in key store DB
                    CentralDataStore.SaveDeploymentDetailsAsync(EAppSetting.DeviceGroupName, deviceGroupName).GetAsyncResult();
                    LogInstallationState(InstallerConstants.DeviceGroupNameSavedSuccessfully, SystemStateLogLevel.INFO);
                    Logger.Info("DeviceGroupName has been saved successfully.");
                }
                else
                {
                    Logger.Info("Removing DeviceGroupName from DeploymentDetails");

                    // Remove DeviceGroupName from key store DB
                    CentralDataStore.DeleteDeploymentDetailsAsync(EAppSetting.DeviceGroupName).GetAsyncResult();
                    LogInstallationState(InstallerConstants.DeviceGroupNameRemovedFromDeploymentSettings, SystemStateLogLevel.INFO);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while saving the device group name " + ex.Message);
            }
        }

        /// <summary>
        /// Save the source sent in the MST file
        /// </summary>
        /// <param name="mstConfiguration">Instance of the MST configuration</param>
        private void SaveSourceDetails(MstDeploymentSettings mstConfiguration)
        {
            // The stored value is parsed ignoring case, but the incoming value is parsed
            // case-sensitively. Once a parsable source is stored, later deployments keep it. There
            // is no try/catch here, so exceptions reach the caller's catch.
            if (Enum.TryParse(CentralDataStore.GetAppSettingsValueAsync(EAppSetting.Source).GetAsyncResult(), true, out ESourceType sourceInDb))
            {
                // Set the source only once during the initial deployment
                Logger.Warning($"Source Type is already set in DB : {sourceInDb}");
            }
            else if (Enum.TryParse(mstConfiguration.Source, out ESourceType source))
            {
                CentralDataStore.SaveAppSettingValueAsync(EAppSetting.Source, source.ToString()).GetAsyncResult();
            }
            else
            {
                Logger.Warning("Invalid Source in Configuration : " + mstConfiguration.Source);
            }
        }

        /// <summary>
        /// Save proxy details
        /// </summary>
        /// <param name="mstDeploymentSettings">MST deployment settings</param>
        private bool SaveProxyDetails(MstDeploymentSettings mstDeploymentSettings)
        {
            try
            {
                // Any option other than Custom is stored as a Direct connection, with no address
                // or credentials.
                if (mstDeploymentSettings.SaProxyOption == EProxyOption.Custom)
                {
                    // Save the proxy sent in mst file
                    Proxy proxy = new Proxy()
                    {
                        IsAuthenticationRequired = Convert.ToBoolean(mstDeploymentSettings.SaProxyRequiresAuthentication),
                        ConnectionType = $"{EProxyOption.Custom}",
                        ProxyAddress = mstDeploymentSettings.SaProxyAddress,
                        ProxyPort = Convert.ToInt32(mstDeploymentSettings.SaProxyPort),
                        ProxyUserName = mstDeploymentSettings.SaProxyUserName ?? string.Empty,
                        ProxySecretCode = mstDeploymentSettings.SaProxyPassword ?? string.Empty,
                        ProxyOption = mstDeploymentSettings.SaProxyOption,
                        ModifiedTime = DateTime.Now,
                    };

                    // If Convert.ToBoolean or Convert.ToInt32 above cannot convert a value, such
                    // as a port of "80a", the exception is caught below and false makes
                    // ApplyDeploymentSettingsAsync stop.
                    CentralDataStore.SaveProxyAsync(proxy).GetAsyncResult();
                }
                else
                {
                    // Save the proxy details as Direct connection
                    Proxy proxy = new Proxy()
                    {
                        ProxyOption = EProxyOption.Direct,
                        ConnectionType = $"{EProxyOption.Direct}"
                    };

                    // The Direct record sets only the option and connection type.
                    CentralDataStore.SaveProxyAsync(proxy).GetAsyncResult();
                }

                Logger.Info("Proxy Details has been saved successfully.");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while saving the proxy " + ex.Message);
            }
            // Reached only from the catch.
            return false;
        }

        /// <summary>
        /// Save CRM details
        /// </summary>
        /// <param name="mstDeploymentSettings">MST deployment settings</param>
        private void SaveCRMDetails(MstDeploymentSettings mstDeploymentSettings)
        {
            try
            {
                // Checking the MST file contains the active CRM information
                if (string.IsNullOrEmpty(mstDeploymentSettings.SeedPinCrm) || string.IsNullOrWhiteSpace(mstDeploymentSettings.SaHostNameCrm)
                    || !int.TryParse(mstDeploymentSettings.SeedPinCrm, out int _))
                {
                    // Example: seed "1234" with host "h" is saved. Seed "12a4", an out-of-range
                    // seed such as "99999999999", or a blank host is rejected. The parsed number
                    // is discarded and the original text is saved.
                    Logger.Info("Valid CRM information is not available in MST settings.");
                    LogInstallationState(InstallerConstants.CrmInfoNotAvailableInMst, SystemStateLogLevel.WARN);
                    // On rejection, any seed and host stored by an earlier deployment stay
                    // untouched.
                    return;
                }

                // Saving OPM active service host address and Seed value
                CentralDataStore.SaveDeploymentDetailsAsync(EAppSetting.GrantKey, mstDeploymentSettings.SeedPinCrm, true).GetAsyncResult();
                // The host is written only after the seed save has completed.
                CentralDataStore.SaveDeploymentDetailsAsync(EAppSetting.OpmHostName, mstDeploymentSettings.SaHostNameCrm, true).GetAsyncResult();

                Logger.Info("CRM information has been saved successfully from MST settings.");
                LogInstallationState(InstallerConstants.CrmInfoSavedFromMst, SystemStateLogLevel.INFO);
            }
            catch (Exception ex)
            {
                // Errors are logged only, so the callers continue with source details even when
                // CRM values fail.
                Logger.Error("Error occurred while saving OPM host address and Seed value " + ex.Message);
            }
        }

        /// <summary>
        /// Logging status in to csv file if it is enabled in the registry.
        /// </summary>
        /// <param name="installerStatus">Installer status.</param>
        /// <param name="logLevel">log yype</param>
        private void LogInstallationState(InstallerStatus installerStatus, SystemStateLogLevel logLevel = SystemStateLogLevel.WARN)
        {
            // Time is the current time as a Unix timestamp string, and the status code and message
            // are joined with " : ".
            var installationStateInfo = new InstallationStateInfo
            {
                StatusCode = installerStatus.StatusCode + " : " + installerStatus.StatusMessage,
                Time = DateTime.Now.ToUnixTimeStamp().ToString()
            };
            // Installer states are always logged under the same owner with the level passed in,
            // defaulting to WARN.
            _systemStateLogger.LogInstallerState(JsonSerializer.Serialize(installationStateInfo), LogOwners.SAClientShell, logLevel);
        }

        /// <summary>
        /// Retrieves the policy ID stored in the registry
        /// </summary>
        /// <returns>Policy ID from registry</returns>
        private string GetPolicyIdFromRegistry()
        {
            Logger.Info("Fetching the policy ID from registry.");

            // Reads the group policy deployment key, so LastGroupPolicyID reflects registry policy
            // rather than the settings passed to ApplyDeploymentSettingsAsync.
            MstDeploymentSettings deploymentSettings = _gpoRegistryReader.ReadDeploymentSettingsFromRegistry("SOFTWARE\\\\Policies\\\\Torritix\\\\SupportAssistAgent\\\\Deployment");
            if (deploymentSettings is null)
            {
                Logger.Info("No GPO found in registry.");
                return string.Empty;
            }

            string policyId = deploymentSettings.PolicyGuid;
            Logger.Debug("Last Applied Policy ID : " + policyId);
            return policyId;
        }

        /// <summary>
        /// Schedules to upload SA debug logs on deployment failure
        /// </summary>
        private void ScheduleToUploadDebugLogOnDeploymentFailure()
        {
            // Uploads SA debug logs when configured from consumer setting applet
            if (_systemStateLogger is null || _systemStateLogger.GetType().Equals(typeof(ConsumerStateLogger)))
            {
                // GetType().Equals matches only that exact logger type, not subclasses. A null
                // logger also skips scheduling.
                return;
            }

            // The null-conditional skips the write when the data store cannot be resolved;
            // otherwise the flag is stored as the text "True".
            CentralDataStore?.SaveAppSettingValueAsync(EAppSetting.ScheduleUploadLogOnFailure, true.ToString()).GetAsyncResult();
        }

        /// <summary>
        /// Validates the policy ID
        /// </summary>
        /// <param name="policyId">Policy ID</param>
        /// <returns>True if policy is valid False otherwise</returns>
        private bool ValidatePolicyId(string policyId)
        {
            // A blank ID is rejected, so a registered device in MDM mode without a policy GUID
            // does not get the settings applied.
            if (string.IsNullOrWhiteSpace(policyId))
            {
                Logger.Info("MST policy ID is empty.");
                return false;
            }

            // The previous mode is read from the same DeploymentMode entry that
            // ApplyDeploymentSettingsAsync writes after a full apply.
            string lastDeployment = CentralDataStore.GetDeploymentDetailsAsync(EAppSetting.DeploymentMode).GetAsyncResult();

            // Stop to apply same MDM policy twice, but proceed to apply same MST policy twice.
            Logger.Info($"Previous deployment mode : {lastDeployment} | Current deployment mode: {EDeploymentMode.MDM}");

            string lastAppliedPolicyId = CentralDataStore.GetDeploymentDetailsAsync(EAppSetting.MstPolicyGuid).GetAsyncResult();
            Logger.Info($"Existing MST policy ID : {lastAppliedPolicyId} | New MST policy ID : {policyId}");

            // Example: new "abc", stored "ABC", last mode "MDM". The IDs match ignoring case and
            // the last mode is not MST, so false is returned. With last mode "MST", or with any
            // different ID, the method returns true.
            if (string.Equals(policyId, lastAppliedPolicyId, StringComparison.OrdinalIgnoreCase))
            {
                if (!string.Equals(lastDeployment, EDeploymentMode.MST.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Info("MST policy ID is same as the previous one. Skipping to apply the MST");
                    return false;
                }
            }

            Logger.Info("MST policy ID is valid.");
            return true;
        }

        /// <summary>
        /// Performs collections uploads
        /// </summary>
        /// <param name="registrationDetails">Registration details</param>
        /// <param name="subClientType">Sub client type</param>
        private async Task DoCollectionUploadAsync(RegisterResponse registrationDetails, EProjectType subClientType)
        {
            try
            {
                // Runs only for the matching sub client type with a stored registration ID. Every
                // other case returns quietly.
                if (subClientType != EProjectType.TORRITIX || registrationDetails is null)
                {
                    return;
                }

                if (string.IsNullOrEmpty(registrationDetails.RegistrationId))
                {
                    return;
                }

                var fileUpload = FileUpload;
                if (fileUpload is null)
                {
                    Logger.Error("FileUpload Plugin could not be loaded. Collection will not be attempted.");
                    return;
                }

                // This is an on-demand upload. Exceptions are logged below and do not stop
                // deployment.
                await fileUpload.UploadCollectionsAsync(EUploadType.ON_DEMAND);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while uploading the collection : " + ex.Message);
            }
        }

        /// <summary>
        /// Perform device registration
        /// </summary>
        /// <param name="registrationManager">Instance of registration manager</param>
        /// <param name="isServiceRestartRequired">Indicates whether service restart is required</param>
        private static async Task DoDeviceRegistrationAsync(IRegistrationManager registrationManager, bool isServiceRestartRequired)
        {
            // Retry registration
            // No need to retry registration if service restart is required. It will retry automatically after SA service restart.
            if (!isServiceRestartRequired)
            {
                // Static and without a try/catch, so a failed registration propagates to
                // ApplyDeploymentSettingsAsync after IsDeployed has already been set.
                Logger.Info("Registering the device as the service restart is not required.");
                await registrationManager.PerformPendingRegistrationAsync();
            }
        }

        /// <summary>
        /// DeRegister device if it is consumer device
        /// </summary>
        private async Task DoDeregisterDeviceAsync(IRegistrationManager registrationManager, RegisterResponse registrationDetails, EProjectType subClientType)
        {
            // Deregister the device while switching from consumer to commercial edition sa
            if (subClientType == EProjectType.TORRITIX)
            {
                // Only a device with a registration ID is deregistered. An access token from the
                // MyAccount plugin is fetched first.
                if (!string.IsNullOrEmpty(registrationDetails?.RegistrationId))
                {
                    string accessToken = await MyAccount.GetAccessTokenAsync();
                    Logger.Info("DeRegistering the device as the anonymous registration done previously.");
                    await registrationManager.DeRegisterAsync(accessToken, false);
                    // Reached only when DeRegisterAsync did not throw, so a failed deregistration
                    // keeps the stored details.
                    await CentralDataStore.DeleteRegistrationDetailsAsync();
                }
            }
        }

        /// <summary>
        /// Determines if the MST is same as the previous one and the registration is completed
        /// </summary>
        /// <param name="deploymentSettings">Details from MST file</param>
        /// <returns>True if deployed with same symmetric key and registration is completed, false otherwise</returns>
        private async Task<bool> IsMstSameSymmetricKeyReAppliedAsync(MstDeploymentSettings deploymentSettings)
        {
            try
            {
                // Proceed further only if registration was completed.
                var registrationDetails = await CentralDataStore.GetRegistrationDetailsAsync();
                // Unregistered devices always take the full apply path.
                if (string.IsNullOrEmpty(registrationDetails?.RegistrationId))
                {
                    Logger.Info("Registration details are not present. Hence, proceeding to apply the MST.");
                    return false;
                }

                var previousSymmetricKey = await CentralDataStore.GetDeploymentDetailsAsync(EAppSetting.LatestSkuSymmetricKey);

                // Compared ignoring case against LatestSkuSymmetricKey. Two null keys also compare
                // equal here.
                if (string.Equals(previousSymmetricKey, deploymentSettings.SymmetricKey, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Info("Old symmetric key is same as the new symmetric key. MST won't be applied.");
                    return true;
                }

                // A second reason to skip the full apply: the pending-changes flag stored as
                // "True" in any casing.
                if (string.Equals(await CentralDataStore.GetDeploymentDetailsAsync(EAppSetting.IsPendingMSTDeploymentChanges), true.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Info("Device is already upgraded with same MST. Hence, proceeding to perform the version update call.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Failures while reading the store fall back to false, which means the full apply
                // path.
                Logger.Error($"Error occurred while validating the symmetric key of the MST : {ex.Message}");
            }
            return false;
        }
    }
}
