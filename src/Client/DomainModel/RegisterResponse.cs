namespace Torritix.SupportAssist.Client.DomainModel
{
    /// <summary>
    /// Registration of the device.
    /// </summary>
    public class RegisterResponse
    {
        /// <summary>
        /// A null or empty ID is treated as a device that is not registered.
        /// </summary>
        public string RegistrationId { get; set; }

        public bool IsAnonymousRegistration { get; set; }
    }
}
