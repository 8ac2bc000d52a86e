// Stand-in for the SupportAssist service helper: there is no Windows service here,
// so a restart is handed to whoever hosts the plugins.
using System;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities.Contracts;

namespace Torritix.SupportAssist.Client.Utilities
{
    public static class AgentServiceUtility
    {
        /// <summary>
        /// Raised when the SupportAssist service is to restart.
        /// </summary>
        public static event Action? ServiceRestartRequested;

        public static void DoSupportAssistServiceRestart(ICertificateUtility certificateUtility, IServiceWindowLauncher serviceWindowLauncher)
        {
            ServiceRestartRequested?.Invoke();
        }
    }
}
