/*
 * The layout of a log target: an optional header line written at the top of every new file, and a
 * pattern for each entry. In the pattern %s is the time stamp, %L the level, %f the calling member
 * and %m the message; "%%" gives a single percent sign and any other text is copied as it stands.
 */
using System.Globalization;
using System.Text;

namespace Syraren.Utilities.Logging
{
    public class LogFormat
    {
        public LogFormat(string headers, string pattern)
        {
            Headers = headers;
            Pattern = pattern ?? "%m";
        }

        /// <summary>
        /// The first line of every new file, or null for none.
        /// </summary>
        public string Headers { get; }

        public string Pattern { get; }

        /// <summary>
        /// Pattern "%s | %L [%f] %m" gives e.g. "2026-01-02 13:04:05.123 | WARN [Refresh] text".
        /// </summary>
        public string Format(DateTime time, LogLevel level, string member, string message)
        {
            var builder = new StringBuilder();
            for (int i = 0; i < Pattern.Length; i++)
            {
                char c = Pattern[i];
                if (c != '%' || i + 1 >= Pattern.Length)
                {
                    builder.Append(c);
                    continue;
                }

                switch (Pattern[++i])
                {
                    case 's': builder.Append(time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)); break;
                    case 'L': builder.Append(level.ToString().ToUpperInvariant()); break;
                    case 'f': builder.Append(member); break;
                    case 'm': builder.Append(message); break;
                    case '%': builder.Append('%'); break;
                    default: builder.Append('%').Append(Pattern[i]); break;
                }
            }
            return builder.ToString();
        }
    }
}
