/*
 * Reads MST deployment settings from the registry by reflection: each public property of
 * MstDeploymentSettings is looked up through IRegistryUtility as a value of the same name under
 * the given key.
 */
using Torritix.SupportAssist.Client.DomainModel.Deployment;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using System;

namespace Torritix.SupportAssist.Client.Utilities.GPO
{
    public class GpoRegistryReader : IGpoRegistryReader
    {
        private readonly IRegistryUtility _registryUtility;

        public GpoRegistryReader(IRegistryUtility registryUtility)
        {
            _registryUtility = registryUtility;
        }

        /// <summary>
        /// Reads a value named after each settings property under the key.
        /// </summary>
        /// <returns>The settings, or null when the key holds none.</returns>
        public MstDeploymentSettings? ReadDeploymentSettingsFromRegistry(string registryPath)
        {
            var settings = new MstDeploymentSettings();
            bool isFound = false;
            foreach (var property in typeof(MstDeploymentSettings).GetProperties())
            {
                string? value = _registryUtility.GetPropertyValue(property.Name, registryPath);
                // A missing value leaves the property at its default, null for strings and Direct
                // for the proxy option, and does not count as found.
                if (value is null)
                {
                    continue;
                }

                // Strings are assigned as read, which fits because every non-enum property of
                // MstDeploymentSettings is a string.
                if (!property.PropertyType.IsEnum)
                {
                    property.SetValue(settings, value);
                }
                else if (Enum.TryParse(property.PropertyType, value, true, out object? enumValue))
                {
                    property.SetValue(settings, enumValue);
                }
                // Reached even when an enum value fails to parse, so unparsable text still counts
                // as found while the property keeps its default.
                isFound = true;
            }
            // Null only when no property had a value, so callers can tell an absent key from
            // partial settings.
            return isFound ? settings : null;
        }
    }
}
