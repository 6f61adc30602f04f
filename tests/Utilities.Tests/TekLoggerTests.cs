/*
 * The rolling log file set up the way the application's start-up does it receives the log lines
 * and rolls over to log.1.txt once the next line would pass the size limit.
 */
using Syraren.Utilities.Logging;
using Xunit;

namespace Utilities.Tests
{
    public class TekLoggerTests
    {
        [Fact]
        public void WritesLinesAndRollsAtMaxSize()
        {
            var root = Path.Combine(Path.GetTempPath(), "LoggerTest" + Guid.NewGuid().ToString("N"));
            // The log root is static, so it is set before the target is added. Files then land
            // under root/App.
            TekLogger.LOG_FILE_PATH = root;
            try
            {
                const int maxBytes = 400;
                // The format prints the time, the level and the calling method before the message,
                // which is the shape the regex below checks.
                TekLogger.AddTargetRollingLogfile("App", RollingStrategies.RollMaxSize(maxBytes), 1, LogLevel.Verbose | LogLevel.Critical,
                    "log", new LogFormat((string)null, "%s | %L [%f] %m"), TargetOptions.BufferedWithFlushesAtEveryWrite);

                for (int i = 0; i < 10; i++)
                {
                    TekLogger.LogWarn($"line {i}");
                }

                var current = Path.Combine(root, "App", "log.txt");
                var rolled = Path.Combine(root, "App", "log.1.txt");
                Assert.True(File.Exists(rolled));
                // Neither file may pass the 400-byte limit, so a line that would cross it goes to
                // a fresh file.
                Assert.True(new FileInfo(rolled).Length <= maxBytes);
                Assert.True(new FileInfo(current).Length <= maxBytes);

                // The rolled file is read before the current one, so together they hold all ten
                // lines in the order they were written.
                var lines = File.ReadAllLines(rolled).Concat(File.ReadAllLines(current)).ToList();
                // Each line is cut at "line " to drop the varying timestamp prefix.
                Assert.Equal(Enumerable.Range(0, 10).Select(i => $"line {i}"), lines.Select(l => l.Substring(l.IndexOf("line "))));
                Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \| WARN \[WritesLinesAndRollsAtMaxSize\] line 9$", lines.Last());
            }
            finally
            {
                (TekLogger.GetTarget(0))?.Dispose();
                Directory.Delete(root, true);
            }
        }
    }
}
