/*
 * Defines fixed installer statuses, each pairing a numeric code with a message for the state log.
 * The codes run from 2001 to 2011 in declaration order, one per member. They are static readonly
 * fields, so each is created once per process and every caller gets the same InstallerStatus
 * instance rather than a fresh copy.
 */
namespace Torritix.SupportAssist.Client.DomainModel
{
    /// <summary>
    /// States of the installation written to the state log.
    /// </summary>
    public static class InstallerConstants
    {
        /// <summary>
        /// 2001 and 2002 are the two outcomes of reading the symmetric key from the MST.
        /// </summary>
        public static readonly InstallerStatus SymmetrickKeySavedSucessfully = new() { StatusCode = 2001, StatusMessage = "Symmetric key saved successfully." };

        public static readonly InstallerStatus UnableToReadSymmetrickKeyFromMst = new() { StatusCode = 2002, StatusMessage = "Unable to read the symmetric key from the MST." };

        public static readonly InstallerStatus UnabletoGetProxyInfo = new() { StatusCode = 2003, StatusMessage = "Unable to get the proxy information." };

        /// <summary>
        /// 2004 and 2005 pair up as the CRM data being present or absent in the MST.
        /// </summary>
        public static readonly InstallerStatus CrmInfoSavedFromMst = new() { StatusCode = 2004, StatusMessage = "CRM information saved from the MST." };

        public static readonly InstallerStatus CrmInfoNotAvailableInMst = new() { StatusCode = 2005, StatusMessage = "CRM information is not available in the MST." };

        public static readonly InstallerStatus DeviceGroupNameSavedSuccessfully = new() { StatusCode = 2006, StatusMessage = "Device group name saved successfully." };

        public static readonly InstallerStatus DeviceGroupNameRemovedFromDeploymentSettings = new() { StatusCode = 2007, StatusMessage = "Device group name removed from the deployment settings." };

        public static readonly InstallerStatus DeploymentSettingSavedSuccessfully = new() { StatusCode = 2008, StatusMessage = "Deployment settings saved successfully." };

        public static readonly InstallerStatus MstRedeploySuccessfully = new() { StatusCode = 2009, StatusMessage = "MST redeployed successfully." };

        /// <summary>
        /// 2010 and 2011 are the two outcomes of the registration step that follows saving the
        /// deployment settings.
        /// </summary>
        public static readonly InstallerStatus RegistrationAttemptedAfterSuccessfulDeploymentSettingSave = new() { StatusCode = 2010, StatusMessage = "Registration attempted after the deployment settings were saved." };

        public static readonly InstallerStatus RegistrationDidNotAttemptedDuetoInternalError = new() { StatusCode = 2011, StatusMessage = "Registration was not attempted due to an internal error." };
    }
}
