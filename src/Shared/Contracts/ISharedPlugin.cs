/*
 * Declares what the Shared plugin, an IAgentPlugin, offers the other plugins: applying deployment
 * settings, handling a sub-client change, updating the source type and checking whether
 * auto-upgrade is allowed.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.DomainModel.ActiveDirectory;
using Torritix.SupportAssist.Client.DomainModel.Deployment;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// Operations the Shared plugin publishes to the other plugins.
    /// </summary>
    public interface ISharedPlugin : IAgentPlugin
    {
        /// <summary>
        /// settings may be null; the deployment mode is passed separately from them.
        /// </summary>
        Task<DeploymentStatus> ApplyDeploymentSettingsAsync(MstDeploymentSettings? settings, EDeploymentMode deploymentMode);

        Task HandleSubClientChangeAsync(DeploymentStatus deploymentStatus);

        Task UpdateSourceTypeAsync();

        Task<bool> IsAutoUpgradeAllowedAsync();
    }
}
