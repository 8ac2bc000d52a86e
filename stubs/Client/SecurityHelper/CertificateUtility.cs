// Stand-in for the SupportAssist certificate helper: keeps the revocation switch only.
namespace Torritix.SupportAssist.Client.SecurityHelper
{
    public class CertificateUtility : ICertificateUtility
    {
        /// <summary>
        /// Whether the certificate revocation check may be skipped.
        /// </summary>
        public static bool CanSkipRevocationCheck { get; set; }
    }
}
