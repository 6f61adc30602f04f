/*
 * A trace listener that writes lines to a file and rolls it over: name.txt becomes name.1.txt,
 * name.1.txt becomes name.2.txt and so on, keeping at most maxRolledFiles old files, and a fresh
 * name.txt starts with the header line. The strategy decides before each line whether to roll;
 * RollFile rolls on demand. All writes go through one lock, so lines from several threads never
 * interleave.
 */
using System.Diagnostics;
using System.Text;

namespace Syraren.Utilities.Logging
{
    /// <summary>
    /// Write and WriteLine take the lock and hand text to Append, which asks the strategy about
    /// rolling before each write. The strategy gets the current length and the text's UTF-8 byte
    /// count. Append then writes through either the kept-open writer or a stream opened for that
    /// one call. RollFile takes the same lock again from inside Append, which works because C# lock
    /// is re-entrant on one thread. The only shared mutable state is m_writer, guarded by m_lock.
    /// RollFile nulls it, so the next Append opens a fresh file at m_filePath.
    /// </summary>
    public class RollingFileTraceListener : TraceListener
    {
        #region Fields

        private readonly object m_lock = new object();
        private readonly string m_filePath;
        private readonly IRollingStrategy m_strategy;
        private readonly int m_maxRolledFiles;
        private readonly string m_headers;
        private readonly bool m_keepOpen;
        private StreamWriter m_writer;

        #endregion

        #region Constructor

        public RollingFileTraceListener(string filePath, IRollingStrategy strategy, int maxRolledFiles, string headers, TargetOptions options)
        {
            m_filePath = filePath;
            m_strategy = strategy;
            // A negative count is clamped to 0, and 0 makes RollFile delete the current file
            // instead of keeping copies.
            m_maxRolledFiles = Math.Max(0, maxRolledFiles);
            m_headers = headers;
            // Without this flag m_writer stays null and Append opens and closes the file for each
            // entry.
            m_keepOpen = options.HasFlag(TargetOptions.BufferedWithFlushesAtEveryWrite);
            // Creating the folder here keeps the first FileStream in Append from failing on a
            // missing directory.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        }

        #endregion

        #region Properties

        public string FilePath => m_filePath;

        #endregion

        #region Methods

        public override void Write(string message)
        {
            lock (m_lock)
            {
                Append(message ?? string.Empty);
            }
        }

        public override void WriteLine(string message)
        {
            lock (m_lock)
            {
                Append((message ?? string.Empty) + Environment.NewLine);
            }
        }

        /// <summary>
        /// Closes the current file, shifts the old ones up by one number (dropping the oldest past
        /// the kept count) and starts a new file.
        /// </summary>
        public void RollFile()
        {
            lock (m_lock)
            {
                // The writer is closed first. The stream allows FileShare.Delete, so an open
                // handle would otherwise keep writing into the moved file.
                CloseWriter();

                // For 3 kept files the order is: delete name.3, move name.2 to name.3, move name.1
                // to name.2, then move name.txt to name.1. Going from the highest number down
                // means each move targets a number already freed.
                string oldest = RolledPath(m_maxRolledFiles);
                if (m_maxRolledFiles > 0 && File.Exists(oldest))
                {
                    File.Delete(oldest);
                }
                for (int i = m_maxRolledFiles - 1; i >= 1; i--)
                {
                    if (File.Exists(RolledPath(i)))
                    {
                        File.Move(RolledPath(i), RolledPath(i + 1), true);
                    }
                }
                if (File.Exists(m_filePath))
                {
                    if (m_maxRolledFiles > 0)
                    {
                        File.Move(m_filePath, RolledPath(1), true);
                    }
                    else
                    {
                        File.Delete(m_filePath);
                    }
                }
            }
        }

        public override void Flush()
        {
            lock (m_lock)
            {
                m_writer?.Flush();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (m_lock)
                {
                    CloseWriter();
                }
            }
            base.Dispose(disposing);
        }

        private void Append(string text)
        {
            // For RollMaxSize(100), a 90-byte file and a 20-byte entry roll first, since 90 + 20 >
            // 100.
            long length = CurrentLength();
            if (m_strategy != null && m_strategy.ShouldRoll(length, Encoding.UTF8.GetByteCount(text)))
            {
                RollFile();
                // After a roll the new file is empty, so resetting length makes WriteText put the
                // header at its top.
                length = 0;
            }

            if (m_keepOpen)
            {
                m_writer ??= new StreamWriter(new FileStream(m_filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete));
                WriteText(m_writer, text, length);
                // CurrentLength reads BaseStream.Length, which counts only flushed bytes, so
                // flushing here keeps the size check accurate.
                m_writer.Flush();
            }
            else
            {
                using var stream = new FileStream(m_filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                using var writer = new StreamWriter(stream);
                WriteText(writer, text, length);
            }
        }

        private void WriteText(StreamWriter writer, string text, long length)
        {
            // The header is written only into an empty file. Its bytes are not part of the
            // pendingBytes the strategy was given.
            if (length == 0 && m_headers != null)
            {
                writer.WriteLine(m_headers);
            }
            writer.Write(text);
        }

        private long CurrentLength()
        {
            if (m_writer != null)
            {
                // While the writer is open its stream length is used instead of asking the file
                // system.
                return m_writer.BaseStream.Length;
            }
            return File.Exists(m_filePath) ? new FileInfo(m_filePath).Length : 0;
        }

        private void CloseWriter()
        {
            m_writer?.Dispose();
            m_writer = null;
        }

        /// <summary>
        /// For logs\app.txt and number 2 this gives logs\app.2.txt.
        /// </summary>
        private string RolledPath(int number) =>
            Path.Combine(Path.GetDirectoryName(m_filePath), $"{Path.GetFileNameWithoutExtension(m_filePath)}.{number}{Path.GetExtension(m_filePath)}");

        #endregion
    }
}
