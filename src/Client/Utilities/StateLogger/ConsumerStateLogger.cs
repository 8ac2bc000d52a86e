using Torritix.SupportAssist.Client.Utilities.Contracts;

namespace Torritix.SupportAssist.Client.Utilities.StateLogger
{
    /// <summary>
    /// State log of a Consumer device.
    /// </summary>
    public class ConsumerStateLogger : SystemStateLogger
    {
        public ConsumerStateLogger(IRegistryUtility registryUtility) : base(registryUtility, "SupportAssistConsumerStateLog.csv")
        {
        }
    }
}
