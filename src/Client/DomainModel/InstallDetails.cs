namespace Torritix.SupportAssist.Client.DomainModel
{
    /// <summary>
    /// Details of the installation.
    /// </summary>
    public class InstallDetails
    {
        public EProjectType ProjectType { get; set; }
    }
}
