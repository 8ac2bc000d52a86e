using Torritix.Client.Framework.Interfaces;
using System;
using System.Linq;

namespace Torritix.SupportAssist.Client.ServiceRegistry
{
    public class PluginResolver : IPluginResolver
    {
        /// <summary>
        /// Gets the first loaded plugin of the given type, else null.
        /// </summary>
        public object? GetInternalPlugin(IAgent agent, Type pluginType)
        {
            return agent.InternalPlugins.FirstOrDefault(pluginType.IsInstanceOfType);
        }
    }
}
