// Stand-in for the SupportAssist registry helper: this machine has no Windows registry,
// so the values live in one in-memory store for the process, as the machine's registry is one.
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Torritix.SupportAssist.Client.Utilities.Contracts;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Registry values in memory, keys matched as Windows matches them.
    /// </summary>
    public class RegistryUtility : IRegistryUtility
    {
        private const string AgentKeyPath = "SOFTWARE\\Torritix\\SupportAssistAgent";

        private static readonly ConcurrentDictionary<string, string> Values = new(StringComparer.OrdinalIgnoreCase);

        public string? GetPropertyValue(string propertyName, string? keyPath = null)
        {
            return Values.TryGetValue(GetName(propertyName, keyPath), out string? value) ? value : null;
        }

        public void SetPropertyValue(string propertyName, string value, string? keyPath = null)
        {
            Values[GetName(propertyName, keyPath)] = value;
        }

        private static string GetName(string propertyName, string? keyPath)
        {
            return Regex.Replace(keyPath ?? AgentKeyPath, @"\\+", "\\").Trim('\\') + "\\" + propertyName;
        }
    }
}
