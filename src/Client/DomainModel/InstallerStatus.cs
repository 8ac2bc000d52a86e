namespace Torritix.SupportAssist.Client.DomainModel
{
    /// <summary>
    /// A state of the installation.
    /// </summary>
    public class InstallerStatus
    {
        /// <summary>
        /// Joined with the message as "code : message" in the installation state log.
        /// </summary>
        public int StatusCode { get; set; }

        public string StatusMessage { get; set; }
    }
}
