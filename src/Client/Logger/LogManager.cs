/*
 * Gives each type an ILogger that tags its lines with the type's short name and writes them to
 * standard error; GetLogger builds a new instance on each call and no state is shared between
 * them.
 */
using System;

namespace Torritix.SupportAssist.Client.Logger
{
    /// <summary>
    /// Gives each type its logger; writes one line a message to standard error.
    /// </summary>
    public class LogManager : ILogger
    {
        private readonly string _typeName;

        /// <summary>
        /// Private, so instances come only from GetLogger.
        /// </summary>
        private LogManager(Type type)
        {
            _typeName = type.Name;
        }

        public static ILogger GetLogger(Type type)
        {
            return new LogManager(type);
        }

        public void Debug(string message) => Write("DEBUG", message);

        public void Info(string message) => Write("INFO", message);

        public void Warning(string message) => Write("WARN", message);

        public void Error(string message) => Write("ERROR", message);

        private void Write(string level, string message)
        {
            // Each line holds the local time to milliseconds, the level, the type name and the
            // message, with no filtering by level.
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {_typeName}: {message}");
        }
    }
}
