/*
 * Base of the per-edition state loggers: a subclass passes a file name, which is placed in the
 * temp folder. Both public log methods share one path that checks the StateLogging registry value
 * on every call before appending a CSV line.
 */
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.AddLogger;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using System;
using System.IO;

namespace Torritix.SupportAssist.Client.Utilities.StateLogger
{
    /// <summary>
    /// Appends the states to a CSV file when the registry value StateLogging is true.
    /// </summary>
    public abstract class SystemStateLogger : ISystemStateLogger
    {
        /// <summary>
        /// Static, so all instances of every subclass in the process serialize their appends
        /// through one lock.
        /// </summary>
        private static readonly object locker = new();

        private readonly IRegistryUtility _registryUtility;

        private readonly string _filePath;

        protected SystemStateLogger(IRegistryUtility registryUtility, string fileName)
        {
            _registryUtility = registryUtility;
            _filePath = Path.Combine(Path.GetTempPath(), fileName);
        }

        public void LogRegistryState(string state, LogOwners owner, SystemStateLogLevel level) => Log(state, owner, level);

        public void LogInstallerState(string state, LogOwners owner, SystemStateLogLevel level) => Log(state, owner, level);

        private void Log(string state, LogOwners owner, SystemStateLogLevel level)
        {
            // Read on each call, so switching StateLogging takes effect without restarting; a
            // missing or non-boolean value counts as false.
            string stateLogging = _registryUtility.GetPropertyValue(Enum.GetName(typeof(ERegistryKey), ERegistryKey.StateLogging));
            if (!ExtensionUtility.GetBoolValueFromString(stateLogging, false))
            {
                return;
            }

            lock (locker)
            {
                // Fields are the round-trip timestamp, owner, level and the state in quotes with
                // inner quotes doubled, so commas or quotes stay in one CSV field; say "ok"
                // becomes "say ""ok""".
                File.AppendAllText(_filePath, $"{DateTime.Now:O},{owner},{level},\"{state.Replace("\"", "\"\"")}\"{Environment.NewLine}");
            }
        }
    }
}
