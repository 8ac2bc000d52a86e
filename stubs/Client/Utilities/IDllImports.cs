// Stand-in for the SupportAssist native Windows calls; nothing here calls them.
namespace Torritix.SupportAssist.Client.Utilities.Contracts
{
    public interface IDllImports
    {
    }
}
