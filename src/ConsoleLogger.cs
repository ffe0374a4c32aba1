/*
 * Writes log lines to standard output and drops any line whose level is below the minimum set at
 * construction. Each line reads like "[Warn]: Worker.cs_Run (42): text", built from caller details
 * that the compiler fills in. It keeps no history, so reading back returns null, and Start and
 * Close do nothing.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace DORRAVEL.Logger
{
    public class ConsoleLogger : ILogger
    {
        public ConsoleLogger(LogLevel minimumLogLevel)
        {
            MinimumLoggingLevel = minimumLogLevel;
        }

        #region Public Interface Members

        public void Log(string text, LogLevel logLevel = LogLevel.Trace, [CallerFilePath] string file = "",
                        [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            // The comparison follows enum order from Trace to Fatal, so with an Info minimum a
            // Debug call is dropped and a Warn call is written.
            if (logLevel >= MinimumLoggingLevel)
            {
                var outPutText = $"[{logLevel}]: {Path.GetFileName(file)}_{member} ({line}): {text}";
                LogMessage(outPutText);
            }
        }

        public void Close()
        {
        }

        public void Start()
        {
            //NOOP
        }

        public string GetLatestLoggedData(int numberOfRecords)
        {
            return null;
        }

        #endregion Public Interface Members

        #region Private And Protected Functions

        private LogLevel MinimumLoggingLevel { get; }

        private void LogMessage(string text)
        {
            System.Console.WriteLine(text);
        }

        #endregion Private And Protected Functions
    }
}
