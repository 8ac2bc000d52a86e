using Torritix.Client.Framework.Interfaces;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// Registers the device with the SupportAssist servers.
    /// </summary>
    public interface IRegistrationManager : IAgentPlugin
    {
        Task UpdateVersionAsync();

        /// <summary>
        /// Called right after deployment only when no service restart is required; otherwise
        /// registration waits for the restart.
        /// </summary>
        Task PerformPendingRegistrationAsync();

        Task DeRegisterAsync(string accessToken, bool isUserInitiated);
    }
}
