// Stand-in for the SupportAssist agent framework: plugin metadata for the agent.
using System;

namespace Torritix.Client.Framework.Common.Annotations
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PluginRequiresAttribute : Attribute
    {
        public string Id { get; set; }

        public string Version { get; set; }
    }
}
