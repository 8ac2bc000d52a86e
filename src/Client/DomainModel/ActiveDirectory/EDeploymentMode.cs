namespace Torritix.SupportAssist.Client.DomainModel.ActiveDirectory
{
    /// <summary>
    /// How the deployment settings reached the device.
    /// </summary>
    public enum EDeploymentMode
    {
        /// <summary>
        /// Names are saved with ToString and compared case-insensitively, so renaming breaks stored
        /// values.
        /// </summary>
        MST,
        MDM,
        ADS
    }
}
