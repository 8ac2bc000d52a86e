namespace Torritix.SupportAssist.Client.DomainModel
{
    /// <summary>
    /// Details of the device.
    /// </summary>
    public class DeviceDetails
    {
        /// <summary>
        /// Copied into RegistryStateInfo.InstanceID when the symmetric key is missing.
        /// </summary>
        public string DeviceName { get; set; }
    }
}
