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
        private readonly RegistryUtility _registry = new();

        [Fact]
        public async Task ApplyDeploymentSettings_NewDevice_SavesSettingsAndRegisters()
        {
            var agent = StartAgent(new CentralDataStore());
            CertificateUtility.CanSkipRevocationCheck = false;

            var status = await agent.SharedPlugin.ApplyDeploymentSettingsAsync(LoadSampleSettings(), EDeploymentMode.MST);

            Assert.True(status.IsDeployed);
            Assert.False(status.IsServiceRestartRequired);
            var store = agent.Store;
            Assert.Equal((EProxyOption.Custom, "proxy.example.com", 8080), (store.Proxy.ProxyOption, store.Proxy.ProxyAddress, store.Proxy.ProxyPort));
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
            Assert.Equal(new[] { "PerformPendingRegistrationAsync" }, agent.Plugins.Calls);
        }

        [Fact]
        public async Task HandleSubClientChange_FailedOnCommercial_FallsBackToConsumerAndRestarts()
        {
            var agent = StartAgent(new CentralDataStore { SubClientType = EProjectType.Commercial, Cases = { "case-1" } });
            _registry.SetPropertyValue(nameof(ERegistryKey.MstPresent), "TRUE");
            _registry.SetPropertyValue(nameof(ERegistryKey.DeleteRegistrationData), "FALSE");

            bool isRestarted = await IsRestartRequestedAsync(() => agent.SharedPlugin.HandleSubClientChangeAsync(new DeploymentStatus()));

            Assert.True(isRestarted);
            Assert.Equal(EProjectType.Consumer, agent.Store.SubClientType);
            Assert.Equal("False", _registry.GetPropertyValue(nameof(ERegistryKey.MstPresent)), ignoreCase: true);
            Assert.Equal("TRUE", _registry.GetPropertyValue(nameof(ERegistryKey.DeleteRegistrationData)));
            Assert.Equal("FALSE", agent.Store.AppSettings[EAppSetting.ProactiveCollectionStatus]);
            Assert.Empty(agent.Store.Cases);
            var expectedCalls = new[]
            {
                "DeleteAllNotificationsAsync", "DeleteAllRemediationNotificationsAsync", "DeleteAllAsync", "DeleteAllCommandsAsync", "CloseUIAsync"
            };
            Assert.Equal(expectedCalls, agent.Plugins.Calls);
        }

        [Fact]
        public async Task UpdateSourceType_RegistrySourceAndNoneSaved_SavesRegistrySource()
        {
            var agent = StartAgent(new CentralDataStore());
            _registry.SetPropertyValue(nameof(ERegistryKey.Source), "partner");

            await agent.SharedPlugin.UpdateSourceTypeAsync();

            Assert.Equal("Partner", agent.Store.AppSettings[EAppSetting.Source]);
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

            Assert.False(await agent.SharedPlugin.IsAutoUpgradeAllowedAsync());
        }

        private static Agent StartAgent(CentralDataStore store)
        {
            var agent = new Agent(store);
            agent.SharedPlugin.OnStartPlugin();
            return agent;
        }

        private static MstDeploymentSettings LoadSampleSettings()
        {
            string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "mst-settings.json"));
            return JsonSerializer.Deserialize<MstDeploymentSettings>(json, Program.JsonOptions);
        }

        /// <summary>
        /// Runs the action and waits briefly for the service restart it may start.
        /// </summary>
        private static async Task<bool> IsRestartRequestedAsync(Func<Task> action)
        {
            using var restarted = new ManualResetEventSlim();
            Action onRestart = restarted.Set;
            AgentServiceUtility.ServiceRestartRequested += onRestart;
            try
            {
                await action();
                return restarted.Wait(TimeSpan.FromSeconds(5));
            }
            finally
            {
                AgentServiceUtility.ServiceRestartRequested -= onRestart;
            }
        }
    }
}
