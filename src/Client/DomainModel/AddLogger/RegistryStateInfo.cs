using System;

namespace Torritix.SupportAssist.Client.DomainModel.AddLogger
{
    /// <summary>
    /// A registration state for the state log.
    /// </summary>
    public class RegistryStateInfo
    {
        public string StatusCode { get; set; }

        /// <summary>
        /// Set from DateTime.Now, unlike the Unix timestamp text in InstallationStateInfo.
        /// </summary>
        public DateTime Time { get; set; }

        public string InstanceID { get; set; }
    }
}
