using System;
using DORRAVEL.Logger;

namespace DORRAVEL.Logger.Example
{
    /// <summary>
    /// Logs to the console, then to rolling files in the folder given as the first argument, and
    /// prints the lines read back from those files.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: dotnet run --project example -- <folder>");
                return 1;
            }

            DORRAVELLogger.RegisterLogger(new ConsoleLogger(LogLevel.Info));
            DORRAVELLogger.Log("Printed: Warn is above the minimum level Info", LogLevel.Warn);
            DORRAVELLogger.Log("Not printed: Debug is below the minimum level Info", LogLevel.Debug);

            var fileLogger = new DORRAVELSeriLogger(args[0], LogLevel.Debug);
            DORRAVELLogger.RegisterLogger(fileLogger);
            DORRAVELLogger.Log("Not written: Trace is below the minimum level Debug");
            DORRAVELLogger.Log("Starting work", LogLevel.Debug);
            DORRAVELLogger.Log("Work done", LogLevel.Info);
            DORRAVELLogger.Log("Something failed", LogLevel.Error);
            // Closing flushes the async file sink, so every line is on disk before it is read back.
            DORRAVELLogger.CloseLogger();

            Console.WriteLine(fileLogger.GetLatestLoggedData(10));
            return 0;
        }
    }
}
