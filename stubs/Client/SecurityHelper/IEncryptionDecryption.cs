// Stand-in for the SupportAssist encryption helper; nothing here calls it.
namespace Torritix.SupportAssist.Client.SecurityHelper
{
    public interface IEncryptionDecryption
    {
    }
}
