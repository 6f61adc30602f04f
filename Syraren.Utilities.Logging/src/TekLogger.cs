/*
 * The process-wide logger. Targets are rolling log files under LOG_FILE_PATH/<appName>/<file>.txt,
 * each with its own set of accepted levels and its own format, and are addressed by the id that
 * AddTargetRollingLogfile returns. LogError, LogWarn, LogInfo and LogCritical write to the first
 * target added (the application log), and also to the console when LogToConsole is set and to
 * System.Diagnostics.Trace when EnableTrace is set; LogTo writes to one given target only. A
 * failure to write a log entry is swallowed, so logging never breaks the caller.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Syraren.Utilities.Logging
{
    public static class TekLogger
    {
        #region Fields

        /// <summary>
        /// Root folder of all log files; each application logs into a sub-folder named after it.
        /// </summary>
        public static string LOG_FILE_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Syraren", "Logs");

        private static readonly object s_lock = new object();
        private static readonly List<Target> s_targets = new List<Target>();

        #endregion

        #region Properties

        /// <summary>
        /// Also write the general log calls to the console.
        /// </summary>
        public static bool LogToConsole { get; set; }

        /// <summary>
        /// Also write the general log calls to System.Diagnostics.Trace.
        /// </summary>
        public static bool EnableTrace { get; set; }

        #endregion

        #region Targets

        /// <summary>
        /// Adds a log file LOG_FILE_PATH/appName/fileName.txt rolled by the given strategy, keeping
        /// maxRolledFiles old files. Returns the id of the new target.
        /// </summary>
        public static int AddTargetRollingLogfile(string appName, IRollingStrategy strategy, int maxRolledFiles, LogLevel levels, string fileName, LogFormat format, TargetOptions options = TargetOptions.None)
        {
            var path = Path.Combine(LOG_FILE_PATH, appName ?? string.Empty, fileName + ".txt");
            var listener = new RollingFileTraceListener(path, strategy, maxRolledFiles, format?.Headers, options);

            lock (s_lock)
            {
                s_targets.Add(new Target(listener, levels, format ?? new LogFormat(null, "%m")));
                return s_targets.Count - 1;
            }
        }

        /// <summary>
        /// The listener behind a target id, or null for an unknown id.
        /// </summary>
        public static TraceListener GetTarget(int target)
        {
            lock (s_lock)
            {
                return target >= 0 && target < s_targets.Count ? s_targets[target].Listener : null;
            }
        }

        /// <summary>
        /// Writes a message to one target, if that target accepts the level.
        /// </summary>
        public static void LogTo(int target, LogLevel level, string message, [CallerMemberName] string memberName = "")
        {
            Target t;
            lock (s_lock)
            {
                if (target < 0 || target >= s_targets.Count)
                {
                    return;
                }
                t = s_targets[target];
            }
            t.Write(level, memberName, message);
        }

        #endregion

        #region General logging

        public static void LogCritical(string message, [CallerMemberName] string memberName = "") =>
            Log(LogLevel.Critical, memberName, message);

        public static void LogCritical(string message, Exception exception, [CallerMemberName] string memberName = "") =>
            Log(LogLevel.Critical, memberName, Combine(message, exception));

        public static void LogError(string message, [CallerMemberName] string memberName = "") =>
            Log(LogLevel.Error, memberName, message);

        public static void LogError(string message, Exception exception, [CallerMemberName] string memberName = "") =>
            Log(LogLevel.Error, memberName, Combine(message, exception));

        public static void LogError(Exception exception, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0) =>
            Log(LogLevel.Error, memberName, Combine(exception, filePath, lineNumber));

        public static void LogWarn(string message, [CallerMemberName] string memberName = "") =>
            Log(LogLevel.Warn, memberName, message);

        public static void LogWarn(Exception exception, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0) =>
            Log(LogLevel.Warn, memberName, Combine(exception, filePath, lineNumber));

        public static void LogInfo(string message, [CallerMemberName] string memberName = "") =>
            Log(LogLevel.Info, memberName, message);

        #endregion

        #region Helpers

        private static void Log(LogLevel level, string memberName, string message)
        {
            Target application;
            lock (s_lock)
            {
                application = s_targets.Count > 0 ? s_targets[0] : null;
            }
            application?.Write(level, memberName, message);

            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} | {level.ToString().ToUpperInvariant()} [{memberName}] {message}";
            if (LogToConsole)
            {
                Console.WriteLine(line);
            }
            if (EnableTrace)
            {
                Trace.WriteLine(line);
            }
        }

        private static string Combine(string message, Exception exception) =>
            exception == null ? message : message + Environment.NewLine + exception;

        private static string Combine(Exception exception, string filePath, int lineNumber) =>
            $"{Path.GetFileName(filePath)}({lineNumber}): {exception}";

        private sealed class Target(RollingFileTraceListener listener, LogLevel levels, LogFormat format)
        {
            public RollingFileTraceListener Listener { get; } = listener;

            public void Write(LogLevel level, string memberName, string message)
            {
                if ((levels & level) == 0)
                {
                    return;
                }
                try
                {
                    Listener.WriteLine(format.Format(DateTime.Now, level, memberName, message));
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        #endregion
    }
}
