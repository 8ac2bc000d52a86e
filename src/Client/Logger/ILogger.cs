namespace Torritix.SupportAssist.Client.Logger
{
    /// <summary>
    /// Writes the log of one type.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Callers pass prebuilt text and only the exception Message, never the stack trace.
        /// </summary>
        void Debug(string message);

        void Info(string message);

        void Warning(string message);

        void Error(string message);
    }
}
