/*
 * Holds the settings of an MST or MDM deployment as plain properties; GpoRegistryReader fills them
 * by reflection from registry values named after each property.
 */
namespace Torritix.SupportAssist.Client.DomainModel.Deployment
{
    /// <summary>
    /// Settings of an MST or MDM deployment.
    /// </summary>
    public class MstDeploymentSettings
    {
        public string PolicyGuid { get; set; }

        public string SymmetricKey { get; set; }

        public string SaCanSkipRevocationCheck { get; set; }

        /// <summary>
        /// The only non-string property; GpoRegistryReader parses it from the member name ignoring
        /// case and leaves it Direct when the text matches no member.
        /// </summary>
        public EProxyOption SaProxyOption { get; set; }

        public string SaProxyRequiresAuthentication { get; set; }

        public string SaProxyAddress { get; set; }

        public string SaProxyPort { get; set; }

        public string SaProxyUserName { get; set; }

        public string SaProxyPassword { get; set; }

        public string SeedPinCrm { get; set; }

        public string SaHostNameCrm { get; set; }

        public string Source { get; set; }

        public string SaDeviceGroupName { get; set; }
    }
}
