using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// Schedules the periodic SupportAssist tasks.
    /// </summary>
    public interface IScheduler
    {
        /// <summary>
        /// Removes every scheduled task; no narrower deletion is offered here.
        /// </summary>
        Task DeleteAllAsync();
    }
}
