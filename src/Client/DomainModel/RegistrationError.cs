namespace Torritix.SupportAssist.Client.DomainModel
{
    /// <summary>
    /// Error of the last registration.
    /// </summary>
    public class RegistrationError
    {
        /// <summary>
        /// Filled from a RegistrationConstants code and description pair.
        /// </summary>
        public string ErrorCode { get; set; }

        public string ErrorMessage { get; set; }
    }
}
