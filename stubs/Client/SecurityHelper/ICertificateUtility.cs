// Stand-in for the SupportAssist certificate helper.
namespace Torritix.SupportAssist.Client.SecurityHelper
{
    public interface ICertificateUtility
    {
    }
}
