// Stand-in for the SupportAssist agent framework: a command the agent broadcasts.
namespace Torritix.Client.Framework.Common
{
    public class BaseCommand
    {
    }
}
