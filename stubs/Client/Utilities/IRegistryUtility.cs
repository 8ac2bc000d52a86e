// Stand-in for the SupportAssist registry helper: the Windows registry.
namespace Torritix.SupportAssist.Client.Utilities.Contracts
{
    /// <summary>
    /// Reads and writes registry values.
    /// </summary>
    public interface IRegistryUtility
    {
        /// <summary>
        /// Gets a value; no key path means the agent's own key.
        /// </summary>
        string? GetPropertyValue(string propertyName, string? keyPath = null);

        /// <summary>
        /// Sets a value; no key path means the agent's own key.
        /// </summary>
        void SetPropertyValue(string propertyName, string value, string? keyPath = null);
    }
}
