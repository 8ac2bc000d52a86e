using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// Hosts the SupportAssist user interface.
    /// </summary>
    public interface IUIPlugin
    {
        /// <summary>
        /// Closes the hosted interface; nothing else is exposed by this contract.
        /// </summary>
        Task CloseUIAsync();
    }
}
