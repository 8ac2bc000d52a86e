using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// Creates and updates the notifications.
    /// </summary>
    public interface INotificationManager
    {
        /// <summary>
        /// Deletes every notification at once; there is no per-item variant here.
        /// </summary>
        Task DeleteAllNotificationsAsync();
    }
}
