/*
 * Do-nothing logger used as the default and the fallback. It discards every message, Start and
 * Close have no effect, and reading back returns null.
 */
using System.Runtime.CompilerServices;

namespace DORRAVEL.Logger
{
    internal class NullLogger:ILogger
    {
        #region Public Interface Members

        public void Close()
        {
        }

        public string GetLatestLoggedData(int numberOfRecords)
        {
            return null;
        }

        public void Log(string message, LogLevel logLevel = LogLevel.Trace, [CallerFilePath] string file = "",
                        [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
        }

        public void Start()
        {
        }

        #endregion
    }
}
