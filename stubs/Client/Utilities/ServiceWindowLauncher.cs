// Stand-in for the SupportAssist launcher of windows from the service; nothing here calls it.
using Torritix.SupportAssist.Client.Utilities.Contracts;

namespace Torritix.SupportAssist.Client.Utilities
{
    public class ServiceWindowLauncher : IServiceWindowLauncher
    {
    }
}
