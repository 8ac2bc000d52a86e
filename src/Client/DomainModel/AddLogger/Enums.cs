/*
 * Owners and levels that SystemStateLogger writes into each state-log line.
 */
namespace Torritix.SupportAssist.Client.DomainModel.AddLogger
{
    public enum LogOwners
    {
        SupportAssist,
        SAClientShell
    }

    public enum SystemStateLogLevel
    {
        INFO,
        WARN
    }
}
