// Stand-in for the SupportAssist agent framework: the contract of every plugin.
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// A plugin the agent loads, starts and stops.
    /// </summary>
    public interface IAgentPlugin
    {
        AgentPluginInfo GetAgentPluginInfo();

        Task<EServiceType> GetServiceTypeAsync();

        Task NotifyAsync(BaseCommand eventMessage);

        Task NotifyAsync(MessageResponse eventMessage);

        void OnStartPlugin();

        void OnStopPlugin();
    }
}
