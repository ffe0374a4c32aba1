/*
 * Holds the process-wide logger behind static methods, and every Log call goes to whichever
 * ILogger is registered, starting with a do-nothing logger. Registering starts the new logger,
 * swaps it in atomically and only then closes the old one, so a caller never reaches an unstarted
 * logger. CloseLogger falls back to the do-nothing logger.
 */
using System.Runtime.CompilerServices;
using System.Threading;

namespace DORRAVEL.Logger
{
    public static class DORRAVELLogger
    {
        private static ILogger internalLogger = new NullLogger();

        internal static ILogger InternalLogger
        {
            get => internalLogger;
            set => internalLogger = value;
        }

        public static void RegisterLogger(ILogger customLogger)
        {
            // Registering the current instance again returns early; otherwise it would be started
            // again and then closed as the old logger.
            if (customLogger == InternalLogger)
            {
                return;
            }

            var newLogger = customLogger ?? new NullLogger();
            newLogger.Start();
            var oldLogger = Interlocked.Exchange(ref internalLogger, newLogger);
            oldLogger.Close();
        }

        public static void Log(string text, LogLevel logLevel = LogLevel.Trace, [CallerFilePath] string file = "",
                               [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            InternalLogger.Log(text, logLevel, file, member, line);
        }

        public static void CloseLogger()
        {
            RegisterLogger(null);
        }

        public static string GetLatestLoggedData(int numberOfRecords = 50)
        {
            // Zero is allowed and is passed on to the logger.
            if (numberOfRecords < 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(numberOfRecords),"Can only Pass Positive Integer value");
            }

            return InternalLogger.GetLatestLoggedData(numberOfRecords);
        }
    }
}
