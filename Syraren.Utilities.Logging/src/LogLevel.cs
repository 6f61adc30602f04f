/*
 * Severity of a log entry, as flags so that a target can accept a set of them. Default is every
 * level from Critical to Info; Verbose adds Debug to that, so it accepts everything.
 */
namespace Syraren.Utilities.Logging
{
    [Flags]
    public enum LogLevel
    {
        Critical = 1,
        Error = 2,
        Warn = 4,
        Info = 8,
        Debug = 16,
        Default = Critical | Error | Warn | Info,
        Verbose = Default | Debug,
    }
}
