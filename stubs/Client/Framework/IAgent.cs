// Stand-in for the SupportAssist agent framework: the agent that hosts the plugins.
using System.Collections.Generic;

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// The agent that loads the plugins.
    /// </summary>
    public interface IAgent
    {
        /// <summary>
        /// The plugins the agent has loaded.
        /// </summary>
        IEnumerable<object> InternalPlugins { get; }
    }
}
