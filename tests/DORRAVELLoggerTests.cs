/*
 * Tests the static DORRAVELLogger facade and ConsoleLogger. A recording ILogger stands in for real
 * output: it stores each Log call as one pipe-joined string and counts its Start and Close calls.
 * Each test registers its own logger, and Dispose closes whatever is current, so the next test
 * starts from the facade's no-op logger.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// DORRAVELLogger and Serilog.Log.Logger are process-wide, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DORRAVEL.Logger.Tests
{
    public class DORRAVELLoggerTests : IDisposable
    {
        private class RecordingLogger : ILogger
        {
            public int Starts, Closes;
            public string LastCall;

            /// <summary>
            /// Only the latest call is kept. The file path is cut to its name so the expected
            /// string does not depend on where the source was built.
            /// </summary>
            public void Log(string message, LogLevel logLevel = LogLevel.Trace, string file = "", string member = "",
                            int line = 0) => LastCall = $"{message}|{logLevel}|{Path.GetFileName(file)}|{member}|{line}";

            public void Close() => Closes++;
            public void Start() => Starts++;
            public string GetLatestLoggedData(int numberOfRecords) => "recorded";
        }

        public void Dispose() => DORRAVELLogger.CloseLogger();

        /// <summary>
        /// Returns the line number of its call site, which the compiler fills in through
        /// CallerLineNumber.
        /// </summary>
        private static int LineHere([CallerLineNumber] int line = 0) => line;

        [Fact]
        public void Log_ForwardsTextLevelAndCallerToRegisteredLogger()
        {
            var logger = new RecordingLogger();
            DORRAVELLogger.RegisterLogger(logger);

            // Both calls must stay on this one line, since the expected line number comes from
            // LineHere; moving it to its own line would make the assertion fail.
            DORRAVELLogger.Log("hello", LogLevel.Warn); var line = LineHere();

            Assert.Equal($"hello|Warn|DORRAVELLoggerTests.cs|{nameof(Log_ForwardsTextLevelAndCallerToRegisteredLogger)}|{line}",
                         logger.LastCall);
        }

        [Fact]
        public void RegisterLogger_StartsNewAndClosesOld_ButNotWhenRegisteredAgain()
        {
            var first = new RecordingLogger();
            var second = new RecordingLogger();

            DORRAVELLogger.RegisterLogger(first);
            // Registering the instance that is already current must neither start nor close it
            // again, so the counts stay at one start and zero closes.
            DORRAVELLogger.RegisterLogger(first);
            Assert.Equal((1, 0), (first.Starts, first.Closes));

            DORRAVELLogger.RegisterLogger(second);
            Assert.Equal((1, 1), (first.Starts, first.Closes));
            Assert.Equal((1, 0), (second.Starts, second.Closes));
        }

        [Fact]
        public void CloseLogger_ClosesCurrentAndLeavesNoOpLogger()
        {
            var logger = new RecordingLogger();
            DORRAVELLogger.RegisterLogger(logger);
            Assert.Equal("recorded", DORRAVELLogger.GetLatestLoggedData());

            DORRAVELLogger.CloseLogger();

            Assert.Equal(1, logger.Closes);
            // After closing, the facade answers with the no-op logger, whose GetLatestLoggedData
            // returns null.
            Assert.Null(DORRAVELLogger.GetLatestLoggedData());
        }

        [Fact]
        public void GetLatestLoggedData_NegativeCountThrows()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => DORRAVELLogger.GetLatestLoggedData(-1));
        }

        [Fact]
        public void ConsoleLogger_PrintsAtOrAboveMinimumLevelOnly()
        {
            // Console.Out is swapped for a StringWriter and restored in finally, so an exception
            // from Log cannot leave later tests writing into it.
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                var logger = new ConsoleLogger(LogLevel.Warn);
                logger.Log("below", LogLevel.Info, "/src/File.cs", "Member", 11);
                logger.Log("text", LogLevel.Warn, "/src/File.cs", "Member", 12);
            }
            finally
            {
                Console.SetOut(original);
            }

            // The Info line is dropped because it is below the Warn minimum. The kept line has the
            // form [level]: fileName_member (line): message.
            Assert.Equal("[Warn]: File.cs_Member (12): text" + Environment.NewLine, output.ToString());
        }
    }
}
