// Stand-in for the SupportAssist agent framework: a response the agent broadcasts.
namespace Torritix.Client.Framework.Common
{
    public class MessageResponse
    {
    }
}
