// Stand-in for the SupportAssist agent, the Windows service that loads the plugins.
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.Plugin.Shared;
using System.Collections.Generic;

namespace Torritix.SupportAssist.AgentHost
{
    /// <summary>
    /// Holds the data store, the other plugins and the Shared plugin.
    /// </summary>
    public class Agent : IAgent
    {
        public Agent(CentralDataStore store)
        {
            Store = store;
            Plugins = new StandInPlugins(store);
            SharedPlugin = new SharedPluginManager(this);
        }

        public CentralDataStore Store { get; }

        public StandInPlugins Plugins { get; }

        public SharedPluginManager SharedPlugin { get; }

        public IEnumerable<object> InternalPlugins => new object[] { Store, Plugins, SharedPlugin };
    }
}
