/*
 * How a log target writes its file. Without options each entry opens the file, appends and closes
 * it again. BufferedWithFlushesAtEveryWrite keeps the file open behind a buffered writer (shared
 * for reading, so the file can be copied while the program runs) and flushes after every entry.
 */
namespace Syraren.Utilities.Logging
{
    [Flags]
    public enum TargetOptions
    {
        None = 0,
        BufferedWithFlushesAtEveryWrite = 1,
    }
}
