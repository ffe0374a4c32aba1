/*
 * Contract for loggers: logging with caller details, start and close hooks, and reading back a
 * number of recent lines.
 */
using System.Runtime.CompilerServices;

namespace DORRAVEL.Logger
{
    public interface ILogger
    {
        void Log(string message, LogLevel logLevel = LogLevel.Trace, [CallerFilePath] string file = "",
                 [CallerMemberName] string member = "", [CallerLineNumber] int line = 0);

        void Close();
        void Start();

        string GetLatestLoggedData(int numberOfRecords);
    }
}
