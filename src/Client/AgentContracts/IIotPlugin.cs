using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// Runs the commands sent to the device.
    /// </summary>
    public interface IIotPlugin
    {
        /// <summary>
        /// Removes every stored command; no filter or subset is offered here.
        /// </summary>
        Task DeleteAllCommandsAsync();
    }
}
