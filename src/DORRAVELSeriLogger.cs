/*
 * Sends log lines to Serilog's global logger, which writes them asynchronously to size-capped,
 * daily-rolling text files in a fixed subfolder, and reads the newest lines back from those files.
 * The constructor only checks and stores settings. Start creates the folder, builds the pipeline,
 * lets a subclass extend it, and installs it. Reading lists the folder's text files newest-created
 * first and takes lines from each until the requested count is met.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Serilog;
using SeriLogEvent = Serilog.Events;

namespace DORRAVEL.Logger
{
    /// <summary>
    /// Writes through the static Serilog.Log.Logger, so only one instance can be active at a time,
    /// and Close flushes and disposes this instance's own logger.
    /// </summary>
    public class DORRAVELSeriLogger : ILogger
    {
        public DORRAVELSeriLogger(string baseLogsFolderPath, LogLevel minimumLoggingLevel):this(baseLogsFolderPath,minimumLoggingLevel,defaultFileSizeLimitBytes,defaultRetainedFileCount)
        {
            
        }

        public DORRAVELSeriLogger(string baseLogsFolderPath, LogLevel minimumLoggingLevel, int fileSizeLimitBytes,
                             int fileRetainCount)
        {
            if (fileRetainCount < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(fileRetainCount), "Must be positive integer");
            }

            if (fileSizeLimitBytes < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(fileSizeLimitBytes), "Must be positive integer");
            }

            this.FileRetainCount = fileRetainCount;
            this.FileSizeLimitBytes = fileSizeLimitBytes;
            this.MinimumLoggingLevel = minimumLoggingLevel;

            if (string.IsNullOrWhiteSpace(baseLogsFolderPath))
            {
                throw new ArgumentException(nameof(baseLogsFolderPath));
            }

            // Logs go into a fixed subfolder of the given path, for example C:\app plus
            // DORRAVELDebugLogs.
            BaseLogsFolderPath = Path.Combine(baseLogsFolderPath, LogFolderName);
        }

        #region Public Interface Members

        public void Log(string message, LogLevel logLevel = LogLevel.Trace, string file = "", string member = "",
                        int line = 0)
        {
            var actualFile = string.IsNullOrWhiteSpace(file) ? "" : Path.GetFileName(file);
            var outPutText = $"{actualFile}:{member}:{line}: {message}";
            switch (logLevel)
            {
                case LogLevel.Trace:
                    Serilog.Log.Verbose(outPutText);
                    break;

                case LogLevel.Debug:
                    Serilog.Log.Debug(outPutText);
                    break;

                case LogLevel.Info:
                    Serilog.Log.Information(outPutText);
                    break;

                case LogLevel.Warn:
                    Serilog.Log.Warning(outPutText);
                    break;

                case LogLevel.Fatal:
                            Serilog.Log.Fatal(outPutText);
                    break;

                case LogLevel.Error:
                    Serilog.Log.Error(outPutText);
                    break;

                // Values outside the six named levels are dropped without writing anything.
                default:
                    return;
            }
        }

        public void Close()
        {
            // Flushes this instance's async sink; the global Serilog logger is reset only while it is
            // still this instance's.
            if (Serilog.Log.Logger == seriLogger)
            {
                Serilog.Log.CloseAndFlush();
            }
            else
            {
                seriLogger?.Dispose();
            }
        }

        /// <summary>
        /// The folder must exist before the file sink is built, and CreateDirectory does nothing if
        /// it is already there.
        /// </summary>
        public void Start()
        {
            Directory.CreateDirectory(BaseLogsFolderPath);
            RegisterSeriLogger();
        }


        #endregion Public Interface Members

        #region Private and Protected Members

        #region LoggerConfiguration

        private string BaseLogsFolderPath { get; }

        /// <summary>
        /// Set by Start and also installed globally. Close compares it with Serilog.Log.Logger to
        /// decide between closing the global logger and disposing only this one.
        /// </summary>
        private Serilog.Core.Logger seriLogger;

        private void RegisterSeriLogger()
        {
            // Daily rolling puts the date before the extension and size rolling adds a sequence
            // number, so the folder holds several LogFile*.txt files.
            var logFilePath = Path.Combine(BaseLogsFolderPath, $"{FileName}.{textExtension}");

            // The file sink is wrapped in Async, so events are queued and written on a background
            // worker; that is why Close must flush or dispose. The positional arguments set the
            // path, the sink minimum, the template, the size limit, unbuffered and unshared
            // writes, daily rolling, rolling on size, and the retained file count.
            var loggerConfiguration =
                GetBaseLoggerConfiguration()
                    .WriteTo.Async(a => a.File(
                                       logFilePath,
                                       SeriLogMinimumLogLevel(MinimumLoggingLevel),
                                       OutputFormat,
                                       null,
                                       FileSizeLimitBytes,
                                       null,
                                       false,
                                       logFileSharing,
                                       null,
                                       rollingInterval,
                                       rollOnFileSizeLimit,
                                       FileRetainCount,
                                       null,
                                       null));

            // A subclass override that returns null makes startup fail. The replaced global logger
            // is disposed, which writes its buffered lines and releases its file.
            var previousLogger = Serilog.Log.Logger;
            // Putting the same instance in both the field and the global property is what lets
            // Close recognise it later.
            Serilog.Log.Logger = seriLogger = (AddCustomConfiguration(loggerConfiguration, MinimumLoggingLevel) ?? throw new InvalidOperationException("Tried setting configuration to null, Null Configuration cannot be passed")).CreateLogger();
            (previousLogger as IDisposable)?.Dispose();



        }

        /// <summary>
        /// The pipeline minimum matches the sink minimum, so lower events are discarded before they
        /// reach the async queue. Unknown levels fall back to Verbose.
        /// </summary>
        private LoggerConfiguration GetBaseLoggerConfiguration()
        {
            var loggerConfiguration = new LoggerConfiguration();
            switch (MinimumLoggingLevel)
            {
                case LogLevel.Trace:
                    return loggerConfiguration.MinimumLevel.Verbose();
                case LogLevel.Debug:
                    return loggerConfiguration.MinimumLevel.Debug();
                case LogLevel.Info:
                    return loggerConfiguration.MinimumLevel.Information();
                case LogLevel.Warn:
                    return loggerConfiguration.MinimumLevel.Warning();
                case LogLevel.Error:
                    return loggerConfiguration.MinimumLevel.Error();
                case LogLevel.Fatal:
                    return loggerConfiguration.MinimumLevel.Fatal();
                default:
                    return loggerConfiguration.MinimumLevel.Verbose();
            }
        }

        /// <summary>
        /// Receives the configuration with its level and file sink already set. An override may add
        /// to it but must return a non-null configuration.
        /// </summary>
        protected virtual LoggerConfiguration AddCustomConfiguration(LoggerConfiguration currentConfig,
                                                                     LogLevel currentMinimumLogLevel) => currentConfig;

        protected SeriLogEvent.LogEventLevel SeriLogMinimumLogLevel(LogLevel minimumLogLevel)
        {
            switch (minimumLogLevel)
            {
                case LogLevel.Trace:
                    return SeriLogEvent.LogEventLevel.Verbose;
                case LogLevel.Debug:
                    return SeriLogEvent.LogEventLevel.Debug;
                case LogLevel.Info:
                    return SeriLogEvent.LogEventLevel.Information;
                case LogLevel.Warn:
                    return SeriLogEvent.LogEventLevel.Warning;
                case LogLevel.Error:
                    return SeriLogEvent.LogEventLevel.Error;
                case LogLevel.Fatal:
                    return SeriLogEvent.LogEventLevel.Fatal;
                default:
                    return SeriLogEvent.LogEventLevel.Verbose;
            };
        }

        #endregion LoggerConfiguration

        #region Data Reading Functions

        private IEnumerable<string> GetLatestLogFiles()
        {
            return GetAllLogFiles().Select(arg => arg.fileName);
        }

        /// <summary>
        /// An empty list, for example when the folder is missing or zero lines are requested, gives
        /// an empty string.
        /// </summary>
        public string GetLatestLoggedData(int numberOfRecords)
        {
            var lines = GetLatestLoggedDataList(numberOfRecords);
            return string.Join(Environment.NewLine, lines);
        }

        internal IList<string> GetLatestLoggedDataList(int numberOfRecords)
        {
            if (!Directory.Exists(BaseLogsFolderPath))
            {
                return Array.Empty<string>();
            }

            return GetContentFromFiles(GetLatestLogFiles(),numberOfRecords);
        }

        private IEnumerable<(DateTime creationTime, string fileName)> GetAllLogFiles()
        {
            // Matches every .txt file in the folder. Files are listed and sorted only when the
            // caller iterates.
            return Directory.EnumerateFiles(BaseLogsFolderPath, $"*.{textExtension}")
                            .Select(arg => (new FileInfo(arg).CreationTime, arg)).OrderByDescending(arg => arg.CreationTime);
        }

        /// <summary>
        /// Each file adds a banner line with its name, then its lines from last to first. Banner
        /// and error lines count as non-log lines. Example: 5 lines requested, newest file has 3
        /// lines, next file has 10. The first file adds its banner and 3 lines, so the need becomes
        /// 5 - (4 - 1) = 2. The second adds its banner and 2 lines, the need becomes 5 - (7 - 2) =
        /// 0, and the loop stops.
        /// </summary>
        private static IList<string> GetContentFromFiles(IEnumerable<string> allFiles, int totalLinesToBeRetrieved)
        {
            if (totalLinesToBeRetrieved < 1)
            {
                return Array.Empty<string>();
            }

            var nonLogLineCount = 0;
            var linesNeededToRetrieve = totalLinesToBeRetrieved;
            // The extra capacity leaves room for one banner line per file, up to the default
            // retained file count.
            var finalContentList = new List<string>(totalLinesToBeRetrieved + defaultRetainedFileCount);

            foreach (var currentFile in allFiles)
            {
                try
                {
                    finalContentList.Add("*********************" + Path.GetFileNameWithoutExtension(currentFile) +
                                         "*********************");
                    nonLogLineCount++;
                    // Reverse reads the whole file into memory before Take keeps the newest lines,
                    // so each file is closed before the next one is opened.
                    finalContentList.AddRange(GetFileContent(currentFile).Reverse().Take(linesNeededToRetrieve));
                
                    linesNeededToRetrieve = totalLinesToBeRetrieved - (finalContentList.Count - nonLogLineCount);
                    if (linesNeededToRetrieve <= 0)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // A file that fails to read keeps its banner and gets a three-line error note.
                    // The remaining need is not recalculated, and the loop moves on to the next
                    // file.
                    finalContentList.Add("*************************************************************************************");
                    finalContentList.Add("Received Exception while reading Content: " + ex.Message);
                    finalContentList.Add("*************************************************************************************");
                    // The three error lines are not counted as log lines either.
                    nonLogLineCount += 3;

                }
            }

            return finalContentList;
        }

        private static IEnumerable<string> GetFileContent(string filePath)
        {
            // FileShare.ReadWrite allows opening a file that the Serilog sink still holds for
            // writing. The iterator keeps the file open until enumeration ends or is disposed.
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(fs))
            {
                while (sr.ReadLine() is string line)
                {
                    yield return line;
                }
            }
        }

        #endregion Data Reading Functions

        #endregion Private and Protected MEmbers

        #region Variables

        #region constants

        private static readonly string LogFolderName = "DORRAVELDebugLogs";
        private static readonly string FileName = "LogFile";
        private static readonly string textExtension = "txt";
        private static readonly string OutputFormat = "{Timestamp:HH:mm:ss} [{Level}] [{SourceContext}] {Message}{NewLine}{Exception}";
        private static readonly int defaultFileSizeLimitBytes = 200 * 1024;//200kb
        private readonly int FileSizeLimitBytes;
        private readonly int FileRetainCount;

        private static readonly bool logFileSharing = false;
        private static readonly bool rollOnFileSizeLimit = true;
        private static readonly RollingInterval rollingInterval = RollingInterval.Day;
        private static readonly int defaultRetainedFileCount = 10;

        private readonly  LogLevel MinimumLoggingLevel;

        #endregion

        #endregion Variables
    }
}
