// Stand-in for the other SupportAssist plugins: registration, warranty, sign-in and upload
// talk to servers, the others to the UI and the device, none of which are here.
// Each call is recorded with its arguments.
using Torritix.Client.Framework.Common;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.AgentHost
{
    public class StandInPlugins : IRegistrationManager, IWarranty, IMyAccount, IFileUpload, IScheduler, IUIPlugin,
        INotificationManager, ISupportAssistRemediationManager, IIotPlugin
    {
        private readonly CentralDataStore _store;

        public StandInPlugins(CentralDataStore store)
        {
            _store = store;
        }

        /// <summary>
        /// The calls made, each with its arguments.
        /// </summary>
        public List<string> Calls { get; } = new();

        public AgentPluginInfo GetAgentPluginInfo() => new() { PluginName = "Registration", PluginEnabled = true };

        public Task<EServiceType> GetServiceTypeAsync() => Task.FromResult(EServiceType.SupportAssistMaintenance);

        public Task NotifyAsync(BaseCommand eventMessage) => Task.CompletedTask;

        public Task NotifyAsync(MessageResponse eventMessage) => Task.CompletedTask;

        public void OnStartPlugin()
        {
        }

        public void OnStopPlugin()
        {
        }

        public Task UpdateVersionAsync() => Record(nameof(UpdateVersionAsync));

        public Task PerformPendingRegistrationAsync() => Record(nameof(PerformPendingRegistrationAsync));

        public Task DeRegisterAsync(string accessToken, bool isUserInitiated) => Record($"{nameof(DeRegisterAsync)}({accessToken}, {isUserInitiated})");

        public async Task<WarrantyDetails?> GetWarrantyAsync(bool forceRefresh)
        {
            await Record($"{nameof(GetWarrantyAsync)}({forceRefresh})");
            return _store.Warranty;
        }

        public async Task<string> GetAccessTokenAsync()
        {
            await Record(nameof(GetAccessTokenAsync));
            return Guid.NewGuid().ToString("N");
        }

        public Task UploadCollectionsAsync(EUploadType uploadType) => Record($"{nameof(UploadCollectionsAsync)}({uploadType})");

        public Task DeleteAllAsync() => Record(nameof(DeleteAllAsync));

        public Task CloseUIAsync() => Record(nameof(CloseUIAsync));

        public Task DeleteAllNotificationsAsync() => Record(nameof(DeleteAllNotificationsAsync));

        public Task DeleteAllRemediationNotificationsAsync() => Record(nameof(DeleteAllRemediationNotificationsAsync));

        public Task DeleteAllCommandsAsync() => Record(nameof(DeleteAllCommandsAsync));

        private Task Record(string call)
        {
            lock (Calls)
            {
                Calls.Add(call);
            }
            return Task.CompletedTask;
        }
    }
}
