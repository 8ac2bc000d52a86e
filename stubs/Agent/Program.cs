// Stand-in for the SupportAssist agent's start: loads the Shared plugin, drives its jobs once and prints what they did.
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.ActiveDirectory;
using Torritix.SupportAssist.Client.DomainModel.Deployment;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities;
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.AgentHost
{
    public static class Program
    {
        public static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };

        public static async Task<int> Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: Agent <mst-settings.json> [MST|MDM|ADS] [<device-state.json>]");
                return 1;
            }

            var settings = JsonSerializer.Deserialize<MstDeploymentSettings>(File.ReadAllText(args[0]), JsonOptions);
            var deploymentMode = args.Length > 1 ? Enum.Parse<EDeploymentMode>(args[1], true) : EDeploymentMode.MST;
            var store = args.Length > 2 ? JsonSerializer.Deserialize<CentralDataStore>(File.ReadAllText(args[2]), JsonOptions) : new CentralDataStore();
            var agent = new Agent(store);
            var plugin = agent.SharedPlugin;

            using var restarted = new ManualResetEventSlim();
            AgentServiceUtility.ServiceRestartRequested += () =>
            {
                Console.WriteLine("Service restart requested: restarting the plugins.");
                plugin.OnStopPlugin();
                plugin.OnStartPlugin();
                restarted.Set();
            };

            plugin.OnStartPlugin();
            Console.WriteLine($"Plugin info: {JsonSerializer.Serialize(plugin.GetAgentPluginInfo(), JsonOptions)}");
            Console.WriteLine($"Service type: {await plugin.GetServiceTypeAsync()}");

            await plugin.UpdateSourceTypeAsync();

            var status = await plugin.ApplyDeploymentSettingsAsync(settings, deploymentMode);
            Console.WriteLine($"ApplyDeploymentSettingsAsync({deploymentMode}): IsDeployed {status.IsDeployed}, IsServiceRestartRequired {status.IsServiceRestartRequired}");

            await plugin.HandleSubClientChangeAsync(status);
            bool isRestarted = (!status.IsDeployed || status.IsServiceRestartRequired) && restarted.Wait(TimeSpan.FromSeconds(3));
            Console.WriteLine($"HandleSubClientChangeAsync: service restarted {isRestarted}, sub-client {store.SubClientType}");

            Console.WriteLine($"IsAutoUpgradeAllowedAsync: {await plugin.IsAutoUpgradeAllowedAsync()}");
            Console.WriteLine($"Store: {JsonSerializer.Serialize(store, JsonOptions)}");
            Console.WriteLine($"Calls to the other plugins: {string.Join(", ", agent.Plugins.Calls)}");

            var registryUtility = new RegistryUtility();
            foreach (var registryKey in new[] { ERegistryKey.MstPresent, ERegistryKey.DeleteRegistrationData })
            {
                Console.WriteLine($"Registry {registryKey}: {registryUtility.GetPropertyValue(registryKey.ToString())}");
            }
            Console.WriteLine($"CanSkipRevocationCheck: {CertificateUtility.CanSkipRevocationCheck}");

            plugin.OnStopPlugin();
            return 0;
        }
    }
}
