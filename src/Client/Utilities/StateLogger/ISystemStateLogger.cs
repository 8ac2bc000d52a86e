using Torritix.SupportAssist.Client.DomainModel.AddLogger;

namespace Torritix.SupportAssist.Client.Utilities.StateLogger
{
    /// <summary>
    /// Writes the registration and installer states to the state log.
    /// </summary>
    public interface ISystemStateLogger
    {
        void LogRegistryState(string state, LogOwners owner, SystemStateLogLevel level);

        void LogInstallerState(string state, LogOwners owner, SystemStateLogLevel level);
    }
}
