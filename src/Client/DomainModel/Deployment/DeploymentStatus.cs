namespace Torritix.SupportAssist.Client.DomainModel.Deployment
{
    /// <summary>
    /// Outcome of applying the deployment settings.
    /// </summary>
    public class DeploymentStatus
    {
        public bool IsDeployed { get; set; }

        /// <summary>
        /// True only for the TORRITIX sub-client type; registration then waits for the restart.
        /// </summary>
        public bool IsServiceRestartRequired { get; set; }
    }
}
