/*
 * Declares the asynchronous store of the client's app settings, deployment details, preferences,
 * proxy, registration, sub-client type, device, install and warranty data, and of the contact and
 * cases it can delete. Values are keyed by EAppSetting or EPreference where a key applies. Saves
 * and deletes report their outcome as a bool, and single-value and record reads have nullable
 * results.
 */
using Torritix.SupportAssist.Client.DomainModel;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// The store of the client's settings and device data.
    /// </summary>
    public interface ICentralDataStore
    {
        Task<bool> SaveAppSettingValueAsync(EAppSetting appSetting, string value);

        Task<string?> GetAppSettingsValueAsync(EAppSetting appSetting);

        /// <summary>
        /// isEncrypted is optional, so callers that pass only a key and value save with the flag
        /// false.
        /// </summary>
        Task<bool> SaveDeploymentDetailsAsync(EAppSetting appSetting, string value, bool isEncrypted = false);

        Task<string?> GetDeploymentDetailsAsync(EAppSetting appSetting);

        Task<bool> DeleteDeploymentDetailsAsync(EAppSetting appSetting);

        Task<string?> GetPreferenceValueAsync(EPreference preference);

        Task<bool> SaveProxyAsync(Proxy proxy);

        Task<bool> SaveRegistrationErrorAsync(RegistrationError registrationError);

        /// <summary>
        /// Saves the sub-client type; true when the type changed.
        /// </summary>
        Task<bool> SaveSubClientTypeAsync(string subClientType);

        /// <summary>
        /// Returns the type as an EProjectType, while SaveSubClientTypeAsync takes it as a string.
        /// </summary>
        Task<EProjectType> GetSubClientTypeAsync();

        Task<RegisterResponse?> GetRegistrationDetailsAsync();

        Task<bool> DeleteRegistrationDetailsAsync();

        Task<DeviceDetails?> GetDeviceDetailsAsync();

        Task<InstallDetails?> GetInstallDetailsAsync();

        Task<WarrantyDetails?> GetWarrantyAsync();

        Task<bool> DeleteContactAsync();

        Task<bool> DeleteAllCasesAsync();
    }
}
