/*
 * Keeps a recently-used file list for one kind of file and the file currently in use. The list
 * is stored through the persistence manager under <special folder>/Syraren/<context>/<name>.xml,
 * so it comes back the next time the program runs; it holds at most maxFileListCount paths, most
 * recent first, each path once (compared without regard to case). With resolveFiles, paths whose
 * files no longer exist are left out when the list is loaded. The open and save prompts use the
 * WPF file dialogs with the given filter lines ("Text Files (*.txt)|*.txt").
 */
using System.IO;
using Microsoft.Win32;
using Syraren.Utilities.Persistence;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Utilities.RecentFiles
{
    /// <summary>
    /// The lock guards the active file and each read-and-replace of the stored list. Both events
    /// are raised only after the lock is released, so no handler runs while it is held.
    /// </summary>
    public class RecentFileManager : IRecentFileManager
    {
        #region Fields

        private readonly object m_lock = new object();
        private readonly string[] m_fileFilter;
        private readonly int m_maxFileListCount;
        /// <summary>
        /// Every change to the list assigns a new list to Persisted.Files and never edits the old
        /// list in place, because only the assignment raises PropertyChanged on the stored object.
        /// </summary>
        private readonly IPersistenceManager<RecentFilesList> m_persisted;
        private readonly WeakEvent<EventArgs> m_activeFileChanged = new WeakEvent<EventArgs>();
        private readonly WeakEvent<EventArgs> m_recentFilesChanged = new WeakEvent<EventArgs>();
        private string m_activeFile;

        #endregion

        #region Constructor

        /// <summary>
        /// With createIfNew, a stored list that cannot be read is replaced by a new, empty one.
        /// </summary>
        public RecentFileManager(string[] fileFilter, string context, string name, int maxFileListCount = 10,
            Environment.SpecialFolder userDataSharedFolder = Environment.SpecialFolder.LocalApplicationData,
            bool resolveFiles = true, bool createIfNew = false)
        {
            m_fileFilter = fileFilter ?? Array.Empty<string>();
            // A count of zero or below becomes 1, so the list always keeps at least the latest
            // file.
            m_maxFileListCount = Math.Max(1, maxFileListCount);
            m_persisted = PersistenceManagerFactory.Instance(userDataSharedFolder).Create<RecentFilesList>(context, name, createIfNew);

            // Blank paths are dropped, and missing files too when resolveFiles is set.
            // Case-insensitive duplicates keep their first spelling, then the list is cut to the
            // maximum. For example, ["a.txt", "", "A.TXT", "b.txt", "c.txt"] with a maximum of 2
            // becomes ["a.txt", "b.txt"].
            var files = m_persisted.Persisted.Files
                .Where(f => !string.IsNullOrEmpty(f) && (!resolveFiles || File.Exists(f)))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(m_maxFileListCount)
                .ToList();
            // The list is written back only when cleaning changed it, so a clean list raises no
            // PropertyChanged at start-up.
            if (!files.SequenceEqual(m_persisted.Persisted.Files))
            {
                m_persisted.Persisted.Files = files;
            }
        }

        #endregion

        #region Properties

        public string ActiveFile
        {
            get
            {
                lock (m_lock)
                {
                    return m_activeFile;
                }
            }
            set
            {
                lock (m_lock)
                {
                    // This comparison is ordinal and case-sensitive, so a path that differs only
                    // in case still counts as a change and raises ActiveFileChanged.
                    if (m_activeFile == value)
                    {
                        return;
                    }
                    m_activeFile = value;
                }
                m_activeFileChanged.Invoke(this, EventArgs.Empty);
            }
        }

        public IEnumerable<string> RecentFiles
        {
            get
            {
                lock (m_lock)
                {
                    // The caller gets a copy taken under the lock, so enumerating it is unaffected
                    // when the stored list is later replaced.
                    return m_persisted.Persisted.Files.ToList();
                }
            }
        }

        public IWeakEvent<EventArgs> ActiveFileChanged => m_activeFileChanged;

        public IWeakEvent<EventArgs> RecentFilesChanged => m_recentFilesChanged;

        #endregion

        #region List

        public void ActivateMostRecent()
        {
            // Reads through RecentFiles, so the lock is taken for the copy only. The setter raises
            // no event when the top entry is already active.
            var mostRecent = RecentFiles.FirstOrDefault();
            if (mostRecent != null)
            {
                ActiveFile = mostRecent;
            }
        }

        public void CommitActiveFile()
        {
            // A null or empty active file commits nothing and raises no event.
            var file = ActiveFile;
            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            lock (m_lock)
            {
                // The new spelling goes first and any case-insensitive match is removed. For
                // example, with [b, A, c], a maximum of 3 and active file "a", the result is [a,
                // b, c].
                var files = m_persisted.Persisted.Files
                    .Where(f => !string.Equals(f, file, StringComparison.OrdinalIgnoreCase))
                    .Prepend(file)
                    .Take(m_maxFileListCount)
                    .ToList();
                m_persisted.Persisted.Files = files;
            }
            // Raised on every commit, even when the order did not change.
            m_recentFilesChanged.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            lock (m_lock)
            {
                m_persisted.Persisted.Files = new List<string>();
            }
            m_recentFilesChanged.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Files

        public string Open(string filePath)
        {
            string text;
            try
            {
                // Only the listed read failures turn into null, and they leave the active file and
                // the list untouched. Any other exception propagates.
                text = File.ReadAllText(filePath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return null;
            }

            // ActiveFile must be set first, because CommitActiveFile reads it.
            ActiveFile = filePath;
            CommitActiveFile();
            return text;
        }

        public void SaveBinary(byte[] data)
        {
            // Writes to the active file only and leaves the list alone. With no active file,
            // WriteAllBytes throws.
            File.WriteAllBytes(ActiveFile, data);
        }

        public Result Browse(out string filePath, string initialDirectory = null)
        {
            filePath = ShowOpenDialog(initialDirectory);
            if (filePath == null)
            {
                return Result.Cancel;
            }

            ActiveFile = filePath;
            CommitActiveFile();
            return Result.Ok;
        }

        public Result PromptOpen(out string fileText, out string filePath, string initialDirectory = null)
        {
            fileText = null;
            filePath = ShowOpenDialog(initialDirectory);
            if (filePath == null)
            {
                return Result.Cancel;
            }

            // Ok is returned once a file was chosen, even if reading it failed. In that case
            // fileText is null, and the active file and list are unchanged.
            fileText = Open(filePath);
            return Result.Ok;
        }

        public Result PromptSave(string nodeName, string fileType = null, OverwriteBehavior overwriteBehavior = OverwriteBehavior.UseSetting)
        {
            var filePath = ShowSaveDialog(fileType, overwriteBehavior);
            if (filePath == null)
            {
                return Result.Cancel;
            }

            // A null text is written as an empty file. The write happens before the active file
            // and list change, so a failed write changes neither.
            File.WriteAllText(filePath, nodeName ?? string.Empty);
            ActiveFile = filePath;
            CommitActiveFile();
            return Result.Ok;
        }

        #endregion

        #region Dialogs

        /// <summary>
        /// The chosen path, or null when the dialog was cancelled. Without an initial directory
        /// the dialog starts in the active file's folder.
        /// </summary>
        private string ShowOpenDialog(string initialDirectory)
        {
            // The filter lines are joined with "|". For example, ["Text Files (*.txt)|*.txt", "All
            // Files (*.*)|*.*"] gives one filter string offering two choices.
            var dialog = new OpenFileDialog
            {
                Filter = string.Join("|", m_fileFilter),
                InitialDirectory = initialDirectory ?? ActiveFolder(),
                CheckFileExists = true,
            };
            // ShowDialog returns a nullable bool, and only true counts as a choice. False or null
            // give null.
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        private string ShowSaveDialog(string fileType, OverwriteBehavior overwriteBehavior)
        {
            // The dialog starts in the active file's folder with its file name filled in. Both are
            // empty when there is no active file.
            var dialog = new SaveFileDialog
            {
                Filter = string.Join("|", m_fileFilter),
                InitialDirectory = ActiveFolder(),
                FileName = Path.GetFileName(ActiveFile ?? string.Empty),
            };
            // Given a fileType such as "txt", a name typed without an extension gets ".txt" added.
            if (!string.IsNullOrEmpty(fileType))
            {
                dialog.DefaultExt = fileType;
                dialog.AddExtension = true;
            }
            // With UseSetting, OverwritePrompt is left at the dialog's own default.
            if (overwriteBehavior == OverwriteBehavior.Prompt)
            {
                dialog.OverwritePrompt = true;
            }
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        private string ActiveFolder()
        {
            var file = ActiveFile;
            // Path.GetDirectoryName returns null for a root path such as "C:\", and that case also
            // yields an empty string.
            return string.IsNullOrEmpty(file) ? string.Empty : Path.GetDirectoryName(file) ?? string.Empty;
        }

        #endregion
    }
}
