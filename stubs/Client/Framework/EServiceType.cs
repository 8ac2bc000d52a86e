// Stand-in for the SupportAssist agent framework: the service a plugin belongs to.
namespace Torritix.Client.Framework.Common
{
    public enum EServiceType
    {
        SupportAssistMaintenance
    }
}
