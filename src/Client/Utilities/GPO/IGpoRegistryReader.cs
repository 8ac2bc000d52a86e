using Torritix.SupportAssist.Client.DomainModel.Deployment;

namespace Torritix.SupportAssist.Client.Utilities.GPO
{
    /// <summary>
    /// Reads deployment settings that a group policy wrote to the registry.
    /// </summary>
    public interface IGpoRegistryReader
    {
        /// <summary>
        /// Null means no policy is present; the helper then saves an empty policy ID.
        /// </summary>
        MstDeploymentSettings? ReadDeploymentSettingsFromRegistry(string registryPath);
    }
}
