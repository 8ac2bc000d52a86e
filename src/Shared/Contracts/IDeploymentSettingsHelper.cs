/*
 * Declares the contract for applying deployment settings, which may be null, under a given
 * deployment mode, and returns a DeploymentStatus asynchronously.
 */
using Torritix.SupportAssist.Client.DomainModel.ActiveDirectory;
using Torritix.SupportAssist.Client.DomainModel.Deployment;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.Shared
{
    public interface IDeploymentSettingsHelper
    {
        Task<DeploymentStatus> ApplyDeploymentSettingsAsync(MstDeploymentSettings? settings, EDeploymentMode deploymentMode);
    }
}
