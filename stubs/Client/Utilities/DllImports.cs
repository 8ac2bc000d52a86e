// Stand-in for the SupportAssist native Windows calls; nothing here calls them.
using Torritix.SupportAssist.Client.Utilities.Contracts;

namespace Torritix.SupportAssist.Client.Utilities
{
    public class DllImports : IDllImports
    {
    }
}
