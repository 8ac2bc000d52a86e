/*
 * Holds one proxy configuration: connection type, address and port, optional credentials, the
 * EProxyOption and when it was last modified.
 */
using System;

namespace Torritix.SupportAssist.Client.DomainModel
{
    /// <summary>
    /// Proxy used to reach the servers.
    /// </summary>
    public class Proxy
    {
        public bool IsAuthenticationRequired { get; set; }

        public string ConnectionType { get; set; }

        public string ProxyAddress { get; set; }

        /// <summary>
        /// An int here, whereas MstDeploymentSettings carries the port as the string SaProxyPort.
        /// </summary>
        public int ProxyPort { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxySecretCode { get; set; }

        public EProxyOption ProxyOption { get; set; }

        public DateTime ModifiedTime { get; set; }
    }
}
