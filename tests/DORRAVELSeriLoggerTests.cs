/*
 * Tests DORRAVELSeriLogger, the Serilog file logger, against a temporary folder unique to each
 * test. Lines are expected in the DORRAVELDebugLogs subfolder, in a file named for today's date.
 * Each test closes the logger before reading, so buffered lines are on disk. Two subclasses
 * override AddCustomConfiguration to show that its result is used and that a null result is
 * rejected.
 */
using System;
using System.IO;
using System.Threading;
using Serilog;
using Xunit;

namespace DORRAVEL.Logger.Tests
{
    public class DORRAVELSeriLoggerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the Guid gives every test a folder of its
        /// own.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "DORRAVELLoggerTests_" + Guid.NewGuid());

        private string LogsFolder => Path.Combine(folder, "DORRAVELDebugLogs");
        /// <summary>
        /// This is the name of the day's first file: LogFile followed by the eight-digit year,
        /// month and day.
        /// </summary>
        private string TodaysFile => Path.Combine(LogsFolder, $"LogFile{DateTime.Now:yyyyMMdd}.txt");

        private class SourceContextLogger : DORRAVELSeriLogger
        {
            public SourceContextLogger(string folder) : base(folder, LogLevel.Trace) { }

            /// <summary>
            /// Adding a SourceContext property fills the bracketed context field of each line with
            /// Custom, which the test at the end checks.
            /// </summary>
            protected override LoggerConfiguration AddCustomConfiguration(LoggerConfiguration currentConfig,
                                                                          LogLevel currentMinimumLogLevel) =>
                currentConfig.Enrich.WithProperty("SourceContext", "Custom");
        }

        private class NullConfigurationLogger : DORRAVELSeriLogger
        {
            public NullConfigurationLogger(string folder) : base(folder, LogLevel.Trace) { }

            /// <summary>
            /// Returns null instead of a configuration, so Start has nothing to build a logger
            /// from.
            /// </summary>
            protected override LoggerConfiguration AddCustomConfiguration(LoggerConfiguration currentConfig,
                                                                          LogLevel currentMinimumLogLevel) => null;
        }

        public void Dispose()
        {
            // The logger is closed first so the sink lets go of its files before the folder is
            // deleted.
            DORRAVELLogger.CloseLogger();
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WritesLinesAtOrAboveMinimumLevelToDailyFile()
        {
            DORRAVELLogger.RegisterLogger(new DORRAVELSeriLogger(folder, LogLevel.Info));
            // The logs subfolder already exists once registration returns, before anything is
            // logged.
            Assert.True(Directory.Exists(LogsFolder));

            DORRAVELLogger.Log("kept", LogLevel.Error);
            DORRAVELLogger.Log("dropped", LogLevel.Debug);
            DORRAVELLogger.CloseLogger();

            var line = Assert.Single(File.ReadAllLines(TodaysFile));
            // The expected line holds the time, the level in Serilog's name, empty brackets
            // because no SourceContext is set, then file:member:line and the message.
            Assert.Matches(@"^\d\d:\d\d:\d\d \[Error\] \[\] DORRAVELSeriLoggerTests\.cs:" +
                           nameof(WritesLinesAtOrAboveMinimumLevelToDailyFile) + @":\d+: kept$", line);
        }

        [Fact]
        public void ConstructorRejectsInvalidArguments()
        {
            // A zero in either size argument is out of range, and a folder of only whitespace is
            // rejected as an invalid argument.
            Assert.Throws<ArgumentOutOfRangeException>(() => new DORRAVELSeriLogger(folder, LogLevel.Info, 1024, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => new DORRAVELSeriLogger(folder, LogLevel.Info, 0, 1));
            Assert.Throws<ArgumentException>(() => new DORRAVELSeriLogger(" ", LogLevel.Info));
        }

        [Fact]
        public void GetLatestLoggedData_ReturnsHeaderAndNewestLinesFirst()
        {
            var logger = new DORRAVELSeriLogger(folder, LogLevel.Trace);
            DORRAVELLogger.RegisterLogger(logger);
            DORRAVELLogger.Log("one");
            DORRAVELLogger.Log("two");
            DORRAVELLogger.Log("three");
            DORRAVELLogger.CloseLogger();

            // Of three logged lines, only the two newest come back, in newest-first order under
            // one header line for the file. A count of zero gives an empty string.
            var lines = logger.GetLatestLoggedData(2).Split(Environment.NewLine);

            Assert.Equal(3, lines.Length);
            Assert.Equal($"*********************LogFile{DateTime.Now:yyyyMMdd}*********************", lines[0]);
            Assert.EndsWith(": three", lines[1]);
            Assert.EndsWith(": two", lines[2]);
            Assert.Equal("", logger.GetLatestLoggedData(0));
        }

        [Fact]
        public void GetLatestLoggedData_ReadsRolledFilesNewestFirstWithoutCountingHeaders()
        {
            // A one-byte limit makes the sink roll into a new file for every line.
            var logger = new DORRAVELSeriLogger(folder, LogLevel.Trace, 1, 10);
            DORRAVELLogger.RegisterLogger(logger);
            foreach (var text in new[] { "one", "two", "three" })
            {
                DORRAVELLogger.Log(text);
                // Files are ordered by creation time, so each must be created in a later clock tick.
                Thread.Sleep(100);
            }
            DORRAVELLogger.CloseLogger();

            var lines = logger.GetLatestLoggedData(2).Split(Environment.NewLine);

            // Each rolled file adds its own header above its line, and headers don't count toward
            // the two lines asked for. So the files with the _002 and _001 suffixes appear, and
            // the file holding one is left out.
            Assert.Equal(4, lines.Length);
            Assert.Contains("_002*", lines[0]);
            Assert.EndsWith(": three", lines[1]);
            Assert.Contains("_001*", lines[2]);
            Assert.EndsWith(": two", lines[3]);
        }

        [Fact]
        public void Start_DisposesReplacedLoggerAndClosingItKeepsNewOneWriting()
        {
            var first = new DORRAVELSeriLogger(folder, LogLevel.Trace);
            // Started directly and never registered, so this line goes straight to the first
            // logger's file.
            first.Start();
            first.Log("unregistered");
            // The second logger writes to its own subfolder, so TodaysFile belongs to the first
            // logger alone.
            DORRAVELLogger.RegisterLogger(new DORRAVELSeriLogger(Path.Combine(folder, "second"), LogLevel.Trace));
            // Starting the second logger released the first one's file, with its line written.
            using (var reader = new StreamReader(new FileStream(TodaysFile, FileMode.Open, FileAccess.Read, FileShare.None)))
            {
                // Opening the file with FileShare.None succeeds only if no handle is still open on
                // it.
                Assert.EndsWith(": unregistered", reader.ReadToEnd().TrimEnd());
            }

            // Closing the replaced second logger must not stop the first one.
            DORRAVELLogger.RegisterLogger(first);
            DORRAVELLogger.Log("registered");
            DORRAVELLogger.CloseLogger();
            // The line is read after closing, so it has been flushed. The first logger still wrote
            // it, even though closing the second one ran in between.
            Assert.EndsWith(": registered", first.GetLatestLoggedData(1));
        }

        [Fact]
        public void AddCustomConfiguration_IsAppliedToWrittenLines()
        {
            DORRAVELLogger.RegisterLogger(new SourceContextLogger(folder));
            DORRAVELLogger.Log("custom", LogLevel.Info);
            DORRAVELLogger.CloseLogger();

            Assert.Contains("[Information] [Custom] ", Assert.Single(File.ReadAllLines(TodaysFile)));
        }

        [Fact]
        public void AddCustomConfiguration_ReturningNullMakesStartThrow()
        {
            // Registering starts the logger, so the exception for the null configuration comes out
            // of RegisterLogger.
            Assert.Throws<InvalidOperationException>(() => DORRAVELLogger.RegisterLogger(new NullConfigurationLogger(folder)));
        }
    }
}
