using Torritix.SupportAssist.AgentHost;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.ActiveDirectory;
using Torritix.SupportAssist.Client.DomainModel.Deployment;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// The plugin, its container, the registry and the restart event are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.SupportAssist.Client.Plugin.Shared.Tests
{
    public class SharedPluginManagerTests
    {
        /// <summary>
        /// A new instance per test, but it reads and writes one static value store, so registry
        /// values set by one test stay visible to the tests that run after it.
        /// </summary>
        private readonly RegistryUtility _registry = new();

        [Fact]
        public async Task ApplyDeploymentSettings_NewDevice_SavesSettingsAndRegisters()
        {
            var agent = StartAgent(new CentralDataStore());
            // Cleared first because the flag is static; the later assertion then shows that this
            // deployment set it.
            CertificateUtility.CanSkipRevocationCheck = false;

            var status = await agent.SharedPlugin.ApplyDeploymentSettingsAsync(LoadSampleSettings(), EDeploymentMode.MST);

            Assert.True(status.IsDeployed);
            Assert.False(status.IsServiceRestartRequired);
            var store = agent.Store;
            // Compared as one tuple so a failure shows all three proxy fields together.
            Assert.Equal((EProxyOption.Custom, "proxy.example.com", 8080), (store.Proxy.ProxyOption, store.Proxy.ProxyAddress, store.Proxy.ProxyPort));
            // The values the sample settings file is expected to yield; DeploymentMode and
            // DeploymentType are both expected as MST.
            var expectedDetails = new Dictionary<EAppSetting, string>
            {
                [EAppSetting.SymmetricKey] = "c2FtcGxlLXN5bW1ldHJpYy1rZXk=",
                [EAppSetting.GrantKey] = "482913",
                [EAppSetting.OpmHostName] = "crm.example.com",
                [EAppSetting.DeviceGroupName] = "Finance",
                [EAppSetting.DeploymentMode] = "MST",
                [EAppSetting.MstPolicyGuid] = "6f1c2b9e-3d4a-4c8e-9b7f-2a5d8e1c4f60",
                [EAppSetting.DeploymentType] = "MST",
                [EAppSetting.SkipRevocationCheck] = "True"
            };
            Assert.All(expectedDetails, pair => Assert.Equal(pair.Value, store.DeploymentDetails[pair.Key]));
            Assert.Equal("Partner", store.AppSettings[EAppSetting.Source]);
            Assert.Equal("MSP", store.AppSettings[EAppSetting.ProjectType]);
            Assert.Equal("True", store.AppSettings[EAppSetting.ServerSettingUpdated]);
            Assert.True(CertificateUtility.CanSkipRevocationCheck);
            // For an unregistered device, the test expects a pending registration to be the only
            // call to the other plugins.
            Assert.Equal(new[] { "PerformPendingRegistrationAsync" }, agent.Plugins.Calls);
        }

        [Fact]
        public async Task ApplyDeploymentSettings_NoSettingsOrNoSymmetricKey_IsNotDeployed()
        {
            var agent = StartAgent(new CentralDataStore());

            // Null settings must leave the store untouched: no proxy and no deployment details.
            var status = await agent.SharedPlugin.ApplyDeploymentSettingsAsync(null, EDeploymentMode.MST);

            Assert.False(status.IsDeployed);
            Assert.Null(agent.Store.Proxy);
            Assert.Empty(agent.Store.DeploymentDetails);

            var settings = LoadSampleSettings();
            // Same agent and store as the null call above, so the single registration error
            // checked below also shows that the null call recorded none.
            settings.SymmetricKey = null;
            status = await agent.SharedPlugin.ApplyDeploymentSettingsAsync(settings, EDeploymentMode.MST);

            Assert.False(status.IsDeployed);
            Assert.False(agent.Store.DeploymentDetails.ContainsKey(EAppSetting.SymmetricKey));
            Assert.Single(agent.Store.RegistrationErrors);
            Assert.Empty(agent.Plugins.Calls);
        }

        [Theory]
        [InlineData("c2FtcGxlLXN5bW1ldHJpYy1rZXk=", null)]
        [InlineData("earlier-key", "True")]
        public async Task ApplyDeploymentSettings_RegisteredDeviceRedeployed_UpdatesVersionOnly(string latestKey, string? isPendingChanges)
        {
            var store = RegisteredStore();
            store.DeploymentDetails[EAppSetting.SymmetricKey] = "earlier-key";
            // In the first case the latest key equals the sample's symmetric key with no
            // pending-changes flag; in the second it differs but the flag is True. Both are
            // expected to give the same outcome.
            store.DeploymentDetails[EAppSetting.LatestSkuSymmetricKey] = latestKey;
            if (isPendingChanges is not null)
            {
                store.DeploymentDetails[EAppSetting.IsPendingMSTDeploymentChanges] = isPendingChanges;
            }
            var agent = StartAgent(store);

            var status = await agent.SharedPlugin.ApplyDeploymentSettingsAsync(LoadSampleSettings(), EDeploymentMode.MST);

            Assert.True(status.IsDeployed);
            Assert.False(status.IsServiceRestartRequired);
            // The stored symmetric key is expected to be removed, not replaced with the new one,
            // and only UpdateVersionAsync is expected to be called.
            Assert.False(store.DeploymentDetails.ContainsKey(EAppSetting.SymmetricKey));
            Assert.Equal(new[] { "UpdateVersionAsync" }, agent.Plugins.Calls);
        }

        [Theory]
        [InlineData("MDM", false)]
        [InlineData("MST", true)]
        public async Task ApplyDeploymentSettings_MdmWithLastPolicyId_AppliedOnlyAfterMst(string lastDeploymentMode, bool isDeployed)
        {
            var store = RegisteredStore();
            // The same GUID the first test expects from the sample, in upper case, so a match is
            // expected regardless of case.
            store.DeploymentDetails[EAppSetting.MstPolicyGuid] = "6F1C2B9E-3D4A-4C8E-9B7F-2A5D8E1C4F60";
            store.DeploymentDetails[EAppSetting.DeploymentMode] = lastDeploymentMode;
            var agent = StartAgent(store);

            var status = await agent.SharedPlugin.ApplyDeploymentSettingsAsync(LoadSampleSettings(), EDeploymentMode.MDM);

            Assert.Equal(isDeployed, status.IsDeployed);
            // A saved proxy serves as the sign that the MDM settings were applied, which is
            // expected only when the last mode was MST.
            Assert.Equal(isDeployed, store.Proxy is not null);
        }

        [Fact]
        public async Task ApplyDeploymentSettings_RegisteredTorritixDevice_DeRegistersAndRequiresRestart()
        {
            var store = RegisteredStore();
            store.SubClientType = EProjectType.TORRITIX;
            var agent = StartAgent(store);

            var status = await agent.SharedPlugin.ApplyDeploymentSettingsAsync(LoadSampleSettings(), EDeploymentMode.MST);

            Assert.True(status.IsDeployed);
            Assert.True(status.IsServiceRestartRequired);
            Assert.Null(store.RegistrationDetails);
            var calls = agent.Plugins.Calls;
            // The upload is expected first and the token request second; the token is then passed
            // to the deregistration.
            Assert.Equal(new[] { "UploadCollectionsAsync(ON_DEMAND)", "GetAccessTokenAsync" }, calls.GetRange(0, 2));
            Assert.Matches(@"^DeRegisterAsync\(\w+, False\)$", Assert.Single(calls, call => call.StartsWith("DeRegisterAsync")));
            Assert.DoesNotContain("PerformPendingRegistrationAsync", calls);
        }

        [Fact]
        public async Task ApplyDeploymentSettings_OtherBranches_FollowSettingsAndStore()
        {
            var store = new CentralDataStore
            {
                Warranty = new() { Status = EWarrantyStatus.NotFound },
                AppSettings = { [EAppSetting.Source] = "Direct" },
                DeploymentDetails = { [EAppSetting.DeviceGroupName] = "Earlier group" }
            };
            var agent = StartAgent(store);
            // Written under a policy key path rather than the agent's own key; the value persists
            // for later tests.
            _registry.SetPropertyValue("PolicyGuid", "gpo-policy-1", @"SOFTWARE\Policies\Torritix\SupportAssistAgent\Deployment");
            var settings = LoadSampleSettings();
            // Each changed setting exercises one branch: a Direct proxy, a seed PIN that is not
            // numeric, and a blank device group.
            settings.SaProxyOption = EProxyOption.Direct;
            settings.SeedPinCrm = "not-a-number";
            settings.SaDeviceGroupName = " ";

            var status = await agent.SharedPlugin.ApplyDeploymentSettingsAsync(settings, EDeploymentMode.MST);

            Assert.True(status.IsDeployed);
            // The stored NotFound warranty is expected to cause a forced warranty refresh.
            Assert.Contains("GetWarrantyAsync(True)", agent.Plugins.Calls);
            Assert.Equal((EProxyOption.Direct, "Direct", null), (store.Proxy.ProxyOption, store.Proxy.ConnectionType, store.Proxy.ProxyAddress));
            // Unlike the first test, where GrantKey comes out as 482913, a non-numeric seed PIN is
            // expected to leave no grant key.
            Assert.False(store.DeploymentDetails.ContainsKey(EAppSetting.GrantKey));
            // A blank device group is expected to remove the earlier stored group rather than keep
            // it or save the blank value.
            Assert.False(store.DeploymentDetails.ContainsKey(EAppSetting.DeviceGroupName));
            // An already saved source is expected to be kept, not overwritten by the sample's
            // Partner.
            Assert.Equal("Direct", store.AppSettings[EAppSetting.Source]);
            Assert.Equal("gpo-policy-1", store.DeploymentDetails[EAppSetting.LastGroupPolicyID]);
        }

        [Fact]
        public async Task HandleSubClientChange_FailedOnCommercial_FallsBackToConsumerAndRestarts()
        {
            var agent = StartAgent(new CentralDataStore { SubClientType = EProjectType.Commercial, Cases = { "case-1" } });
            _registry.SetPropertyValue(nameof(ERegistryKey.MstPresent), "TRUE");
            _registry.SetPropertyValue(nameof(ERegistryKey.DeleteRegistrationData), "FALSE");

            // A new DeploymentStatus has IsDeployed false, so this is a failed deployment on a
            // Commercial device.
            bool isRestarted = await IsRestartRequestedAsync(() => agent.SharedPlugin.HandleSubClientChangeAsync(new DeploymentStatus()));

            Assert.True(isRestarted);
            Assert.Equal(EProjectType.Consumer, agent.Store.SubClientType);
            // Compared ignoring case because the test does not fix the casing of the written
            // value, unlike DeleteRegistrationData below, which must be exactly TRUE.
            Assert.Equal("False", _registry.GetPropertyValue(nameof(ERegistryKey.MstPresent)), ignoreCase: true);
            Assert.Equal("TRUE", _registry.GetPropertyValue(nameof(ERegistryKey.DeleteRegistrationData)));
            Assert.Equal("FALSE", agent.Store.AppSettings[EAppSetting.ProactiveCollectionStatus]);
            Assert.Empty(agent.Store.Cases);
            var expectedCalls = new[]
            {
                "DeleteAllNotificationsAsync", "DeleteAllRemediationNotificationsAsync", "DeleteAllAsync", "DeleteAllCommandsAsync", "CloseUIAsync"
            };
            // Order matters here: notifications, remediation notifications, schedules and commands
            // are expected to be cleared before the UI closes.
            Assert.Equal(expectedCalls, agent.Plugins.Calls);
        }

        [Theory]
        [InlineData(true, EProjectType.Commercial)]
        [InlineData(false, EProjectType.Consumer)]
        public async Task HandleSubClientChange_DeployedOrAlreadyConsumer_DoesNotRestart(bool isDeployed, EProjectType subClientType)
        {
            var agent = StartAgent(new CentralDataStore { SubClientType = subClientType });

            // A one-second timeout because no restart is expected, so the wait always runs to its
            // end; a shorter wait keeps the test quick.
            bool isRestarted = await IsRestartRequestedAsync(() => agent.SharedPlugin.HandleSubClientChangeAsync(new DeploymentStatus { IsDeployed = isDeployed }), 1);

            Assert.False(isRestarted);
            Assert.Equal(subClientType, agent.Store.SubClientType);
            Assert.Empty(agent.Plugins.Calls);
        }

        [Fact]
        public async Task UpdateSourceType_RegistrySourceAndNoneSaved_SavesRegistrySource()
        {
            var agent = StartAgent(new CentralDataStore());
            // Lower-case registry source; the saved value is expected as Partner, so it is
            // normalized to the enum's casing.
            _registry.SetPropertyValue(nameof(ERegistryKey.Source), "partner");

            await agent.SharedPlugin.UpdateSourceTypeAsync();

            Assert.Equal("Partner", agent.Store.AppSettings[EAppSetting.Source]);
        }

        [Theory]
        [InlineData("Direct", "partner", "Direct")]
        [InlineData(null, "reseller", null)]
        public async Task UpdateSourceType_SavedOrInvalidSource_SavesNothing(string? savedSource, string registrySource, string? expectedSource)
        {
            var store = new CentralDataStore();
            if (savedSource is not null)
            {
                store.AppSettings[EAppSetting.Source] = savedSource;
            }
            var agent = StartAgent(store);
            // The first case has a saved source, which must win over the registry value; the
            // second has a registry value that is not accepted, so nothing is saved.
            _registry.SetPropertyValue(nameof(ERegistryKey.Source), registrySource);

            await agent.SharedPlugin.UpdateSourceTypeAsync();

            Assert.Equal(expectedSource, store.AppSettings.GetValueOrDefault(EAppSetting.Source));
        }

        [Fact]
        public async Task IsAutoUpgradeAllowed_RegisteredCommercialDevice_FollowsPreference()
        {
            var agent = StartAgent(new CentralDataStore
            {
                InstallDetails = new() { ProjectType = EProjectType.Commercial },
                RegistrationDetails = new() { RegistrationId = "registration-1" },
                Preferences = { [EPreference.AutoDownloadUpdate] = "false" }
            });

            // A registered, non-anonymous Commercial device is expected to follow the
            // AutoDownloadUpdate preference, here false.
            Assert.False(await agent.SharedPlugin.IsAutoUpgradeAllowedAsync());
        }

        /// <summary>
        /// Consumer devices are expected to be allowed despite the false preference; an anonymous
        /// Commercial device is expected to be refused only when AnyMstDeploymentStatusFailure is
        /// True, and allowed without it.
        /// </summary>
        [Theory]
        [InlineData(EProjectType.Consumer, false, null, true)]
        [InlineData(EProjectType.Commercial, true, "True", false)]
        [InlineData(EProjectType.Commercial, true, null, true)]
        public async Task IsAutoUpgradeAllowed_ConsumerOrUnconfiguredDevice_IgnoresPreference(EProjectType projectType, bool isAnonymous, string? anyFailure, bool isAllowed)
        {
            var store = new CentralDataStore
            {
                InstallDetails = new() { ProjectType = projectType },
                RegistrationDetails = new() { RegistrationId = "registration-1", IsAnonymousRegistration = isAnonymous },
                Preferences = { [EPreference.AutoDownloadUpdate] = "false" }
            };
            if (anyFailure is not null)
            {
                store.DeploymentDetails[EAppSetting.AnyMstDeploymentStatusFailure] = anyFailure;
            }
            var agent = StartAgent(store);

            Assert.Equal(isAllowed, await agent.SharedPlugin.IsAutoUpgradeAllowedAsync());
        }

        /// <summary>
        /// Every test goes through here, so OnStartPlugin always runs before any other plugin
        /// method is called.
        /// </summary>
        private static Agent StartAgent(CentralDataStore store)
        {
            var agent = new Agent(store);
            agent.SharedPlugin.OnStartPlugin();
            return agent;
        }

        private static CentralDataStore RegisteredStore()
        {
            // A RegistrationDetails value marks the device as registered for the plugin.
            return new CentralDataStore { RegistrationDetails = new() { RegistrationId = "registration-1" } };
        }

        private static MstDeploymentSettings LoadSampleSettings()
        {
            // Read from the test binary's folder, so mst-settings.json must be copied to the
            // output.
            string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "mst-settings.json"));
            // Uses the agent's JSON options, so enum values are read by name and property names
            // ignore case.
            return JsonSerializer.Deserialize<MstDeploymentSettings>(json, Program.JsonOptions);
        }

        /// <summary>
        /// Runs the action and waits briefly for the service restart it may start.
        /// </summary>
        private static async Task<bool> IsRestartRequestedAsync(Func<Task> action, int timeoutSeconds = 5)
        {
            using var restarted = new ManualResetEventSlim();
            // Kept in a variable so that finally removes this exact handler and the static event
            // holds nothing that would fire into a disposed event handle in a later test.
            Action onRestart = restarted.Set;
            AgentServiceUtility.ServiceRestartRequested += onRestart;
            try
            {
                await action();
                // Returns false if no restart is raised before the timeout, and true as soon as
                // one has been raised, including one raised while the action ran.
                return restarted.Wait(TimeSpan.FromSeconds(timeoutSeconds));
            }
            finally
            {
                AgentServiceUtility.ServiceRestartRequested -= onRestart;
            }
        }
    }
}
