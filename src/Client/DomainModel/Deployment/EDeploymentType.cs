/*
 * Lists the deployment types; MST is its only member.
 */
namespace Torritix.SupportAssist.Client.DomainModel.Deployment
{
    public enum EDeploymentType
    {
        MST
    }
}
