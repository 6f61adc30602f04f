/*
 * One recently-used file list with an active file. The prompts and Open make the chosen file the
 * active one and put it at the top of the list; setting ActiveFile directly changes only the
 * active file until CommitActiveFile adds it to the list.
 */
using Syraren.Utilities.WeakEvents;

namespace Syraren.Utilities.RecentFiles
{
    public interface IRecentFileManager
    {
        /// <summary>
        /// The file in use, or null. Changing it raises ActiveFileChanged.
        /// </summary>
        string ActiveFile { get; set; }

        /// <summary>
        /// The list, most recent first.
        /// </summary>
        IEnumerable<string> RecentFiles { get; }

        IWeakEvent<EventArgs> ActiveFileChanged { get; }

        IWeakEvent<EventArgs> RecentFilesChanged { get; }

        /// <summary>
        /// Makes the top entry of the list the active file, if the list has one.
        /// </summary>
        void ActivateMostRecent();

        /// <summary>
        /// Puts the active file at the top of the list.
        /// </summary>
        void CommitActiveFile();

        /// <summary>
        /// Empties the list.
        /// </summary>
        void Clear();

        /// <summary>
        /// Shows an open dialog; a chosen file becomes the active file and tops the list.
        /// </summary>
        Result Browse(out string filePath, string initialDirectory = null);

        /// <summary>
        /// Shows an open dialog and opens the chosen file as Open does, giving its text.
        /// </summary>
        Result PromptOpen(out string fileText, out string filePath, string initialDirectory = null);

        /// <summary>
        /// Reads a file's text and makes it the active file at the top of the list; null when the
        /// file cannot be read.
        /// </summary>
        string Open(string filePath);

        /// <summary>
        /// Shows a save dialog and writes the given text (nodeName) to the chosen file, which
        /// becomes the active file at the top of the list.
        /// </summary>
        Result PromptSave(string nodeName, string fileType = null, OverwriteBehavior overwriteBehavior = OverwriteBehavior.UseSetting);

        /// <summary>
        /// Writes the bytes to the active file.
        /// </summary>
        void SaveBinary(byte[] data);
    }
}
