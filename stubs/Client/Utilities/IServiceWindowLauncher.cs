// Stand-in for the SupportAssist launcher of windows from the service; nothing here calls it.
namespace Torritix.SupportAssist.Client.Utilities.Contracts
{
    public interface IServiceWindowLauncher
    {
    }
}
