// Stand-in for the SupportAssist Central Data Store plugin, the client's database:
// keeps its state in memory, in public properties that a JSON file can load.
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.AgentHost
{
    public class CentralDataStore : ICentralDataStore
    {
        public EProjectType SubClientType { get; set; }

        public Dictionary<EAppSetting, string> AppSettings { get; set; } = new();

        public Dictionary<EAppSetting, string> DeploymentDetails { get; set; } = new();

        /// <summary>
        /// The deployment details saved as encrypted.
        /// </summary>
        public HashSet<EAppSetting> EncryptedDeploymentDetails { get; set; } = new();

        public Dictionary<EPreference, string> Preferences { get; set; } = new();

        public RegisterResponse? RegistrationDetails { get; set; }

        public DeviceDetails? DeviceDetails { get; set; } = new() { DeviceName = Environment.MachineName };

        public InstallDetails? InstallDetails { get; set; } = new() { ProjectType = EProjectType.Consumer };

        public WarrantyDetails? Warranty { get; set; }

        public Proxy? Proxy { get; set; }

        public string? Contact { get; set; }

        public List<string> Cases { get; set; } = new();

        public List<RegistrationError> RegistrationErrors { get; set; } = new();

        public Task<bool> SaveAppSettingValueAsync(EAppSetting appSetting, string value)
        {
            AppSettings[appSetting] = value;
            return Task.FromResult(true);
        }

        public Task<string?> GetAppSettingsValueAsync(EAppSetting appSetting)
        {
            return Task.FromResult(AppSettings.GetValueOrDefault(appSetting));
        }

        public Task<bool> SaveDeploymentDetailsAsync(EAppSetting appSetting, string value, bool isEncrypted = false)
        {
            DeploymentDetails[appSetting] = value;
            if (isEncrypted)
            {
                EncryptedDeploymentDetails.Add(appSetting);
            }
            else
            {
                EncryptedDeploymentDetails.Remove(appSetting);
            }
            return Task.FromResult(true);
        }

        public Task<string?> GetDeploymentDetailsAsync(EAppSetting appSetting)
        {
            return Task.FromResult(DeploymentDetails.GetValueOrDefault(appSetting));
        }

        public Task<bool> DeleteDeploymentDetailsAsync(EAppSetting appSetting)
        {
            EncryptedDeploymentDetails.Remove(appSetting);
            return Task.FromResult(DeploymentDetails.Remove(appSetting));
        }

        public Task<string?> GetPreferenceValueAsync(EPreference preference)
        {
            return Task.FromResult(Preferences.GetValueOrDefault(preference));
        }

        public Task<bool> SaveProxyAsync(Proxy proxy)
        {
            Proxy = proxy;
            return Task.FromResult(true);
        }

        public Task<bool> SaveRegistrationErrorAsync(RegistrationError registrationError)
        {
            RegistrationErrors.Add(registrationError);
            return Task.FromResult(true);
        }

        public Task<bool> SaveSubClientTypeAsync(string subClientType)
        {
            var projectType = Enum.Parse<EProjectType>(subClientType, true);
            bool isChanged = projectType != SubClientType;
            SubClientType = projectType;
            return Task.FromResult(isChanged);
        }

        public Task<EProjectType> GetSubClientTypeAsync()
        {
            return Task.FromResult(SubClientType);
        }

        public Task<RegisterResponse?> GetRegistrationDetailsAsync()
        {
            return Task.FromResult(RegistrationDetails);
        }

        public Task<bool> DeleteRegistrationDetailsAsync()
        {
            bool isDeleted = RegistrationDetails is not null;
            RegistrationDetails = null;
            return Task.FromResult(isDeleted);
        }

        public Task<DeviceDetails?> GetDeviceDetailsAsync()
        {
            return Task.FromResult(DeviceDetails);
        }

        public Task<InstallDetails?> GetInstallDetailsAsync()
        {
            return Task.FromResult(InstallDetails);
        }

        public Task<WarrantyDetails?> GetWarrantyAsync()
        {
            return Task.FromResult(Warranty);
        }

        public Task<bool> DeleteContactAsync()
        {
            bool isDeleted = Contact is not null;
            Contact = null;
            return Task.FromResult(isDeleted);
        }

        public Task<bool> DeleteAllCasesAsync()
        {
            bool isDeleted = Cases.Count > 0;
            Cases.Clear();
            return Task.FromResult(isDeleted);
        }
    }
}
