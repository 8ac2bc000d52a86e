using Torritix.Client.Framework.Interfaces;
using System;

namespace Torritix.SupportAssist.Client.ServiceRegistry
{
    /// <summary>
    /// Finds the plugins the agent has loaded.
    /// </summary>
    public interface IPluginResolver
    {
        /// <summary>
        /// Callers cast the result with "as", so a wrong type also ends up as null.
        /// </summary>
        object? GetInternalPlugin(IAgent agent, Type pluginType);
    }
}
