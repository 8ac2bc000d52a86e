// Stand-in for the SupportAssist agent framework: plugin metadata.
using System;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Metadata a plugin gives the agent.
    /// </summary>
    public class AgentPluginInfo
    {
        public string PluginName { get; set; }

        public Guid PluginGuid { get; set; }

        public string PluginVersion { get; set; }

        public string PluginDescription { get; set; }

        public string PluginApiVersion { get; set; }

        public bool PluginEnabled { get; set; }
    }
}
