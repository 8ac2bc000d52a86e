using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// Manages the SupportAssist remediation.
    /// </summary>
    public interface ISupportAssistRemediationManager
    {
        /// <summary>
        /// Deletes every remediation notification; no filter is taken.
        /// </summary>
        Task DeleteAllRemediationNotificationsAsync();
    }
}
