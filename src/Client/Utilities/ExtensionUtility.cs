using System;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Utilities
{
    public static class ExtensionUtility
    {
        /// <summary>
        /// Waits for the task and returns its result.
        /// </summary>
        public static T GetAsyncResult<T>(this Task<T> task)
        {
            return task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Parses a boolean, else returns the default value.
        /// </summary>
        public static bool GetBoolValueFromString(string? value, bool defaultValue)
        {
            return bool.TryParse(value, out bool result) ? result : defaultValue;
        }

        /// <summary>
        /// Seconds since the Unix epoch.
        /// </summary>
        public static long ToUnixTimeStamp(this DateTime dateTime)
        {
            return new DateTimeOffset(dateTime).ToUnixTimeSeconds();
        }
    }
}
