using Torritix.SupportAssist.Client.Utilities.Contracts;

namespace Torritix.SupportAssist.Client.Utilities.StateLogger
{
    /// <summary>
    /// State log of a Commercial device.
    /// </summary>
    public class CommercialStateLogger : SystemStateLogger
    {
        public CommercialStateLogger(IRegistryUtility registryUtility) : base(registryUtility, "SupportAssistCommercialStateLog.csv")
        {
        }
    }
}
