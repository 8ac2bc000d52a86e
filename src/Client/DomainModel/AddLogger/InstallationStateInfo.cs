namespace Torritix.SupportAssist.Client.DomainModel.AddLogger
{
    /// <summary>
    /// An installer state for the state log.
    /// </summary>
    public class InstallationStateInfo
    {
        public string StatusCode { get; set; }

        /// <summary>
        /// Holds a Unix timestamp as text, not a formatted date.
        /// </summary>
        public string Time { get; set; }
    }
}
