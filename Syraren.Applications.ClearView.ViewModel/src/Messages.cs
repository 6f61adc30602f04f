/*
 * Exposes the shared event log to the message tab: the two event properties hand out the
 * collection's own weak events, Items returns the live collection, and Clear empties it, so every
 * view built on the default instance sees the same entries. Both save paths render the collection
 * through ToText when they are called, so the file holds only the entries present at that moment.
 * The recent-file manager handles the prompted save.
 */
using System.Collections.Generic;
using System.Text;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Utilities.RecentFiles;
using Syraren.Utilities.WeakEvents;
using File = System.IO.File;

namespace Syraren.Applications.ClearView.ViewModel
{
    using System;

    /// <summary>
    /// View-Model for Message Viewer Tab
    /// </summary>
    public class Messages : IDisposable
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Messages"/> class.
        /// </summary>
        public Messages()
            : this(Model.Events.EventCollection.Instance, new RecentFileManager(FileFilter, "Syraren.Applications.ClearView", "RecentMessagesFiles", 1, Environment.SpecialFolder.CommonApplicationData, true))
        {
        }

        /// <summary>
        /// The public constructor chains here with the shared EventCollection.Instance and a
        /// recent-file manager that uses the text and all-files filters; this overload lets callers
        /// supply both.
        /// </summary>
        internal Messages(EventCollection events, IRecentFileManager recentFileManager)
        {
            m_eventCollection = events;
            m_recentFileManager = recentFileManager;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Occurs when a new event is added to the <see cref="EventCollection"/>.
        /// </summary>
        public IWeakEvent<EventEventArgs> NewException
        {
            // Subscribers attach directly to the collection's event object, so this class adds no
            // handlers of its own.
            get { return m_eventCollection.NewEvent; }
        }

        /// <summary>
        /// Occurs when events are cleared.
        /// </summary>
        public IWeakEvent<EventArgs> Cleared
        {
            get { return m_eventCollection.Cleared; }
        }

        /// <summary>
        /// Gets the exception items.
        /// </summary>
        /// <value>
        /// The exception items.
        /// </value>
        public IEnumerable<IEvent> Items
        {
            // Returns the collection itself rather than a copy, so later enumerations see entries
            // added or cleared afterwards.
            get { return m_eventCollection; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Prompts the save.
        /// </summary>
        public void PromptSave()
        {
            // ToText runs before the dialog opens, so entries logged while the dialog is shown are
            // not written.
            m_recentFileManager.PromptSave(ToText(), null, OverwriteBehavior.Prompt);
        }

        /// <summary>
        /// Saves the specified file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        internal void Save(string filePath)
        {
            // Writes without any prompt and replaces an existing file, unlike PromptSave.
            File.WriteAllText(filePath, ToText());
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            m_eventCollection.Clear();
        }

        private string ToText()
        {
            var text = new StringBuilder();
            // Each entry is written as its ToString text followed by a newline, so two events give
            // two lines, and an empty collection yields an empty string.
            foreach (var iEvent in m_eventCollection)
            {
                text.Append(iEvent);
                text.AppendLine();
            }

            return text.ToString();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Only sets the flag, so second and later calls change nothing.
            if (!m_disposed)
            {
                m_disposed = true;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Each entry uses the description|pattern form of file-dialog filters.
        /// </summary>
        private static readonly string[] FileFilter = new[] { "Text Files (*.txt)|*.txt", "All files (*.*)|*.*" };
        private const string TextFileExtension = ".txt";
        private readonly EventCollection m_eventCollection;
        private readonly IRecentFileManager m_recentFileManager;
        private bool m_disposed;

        #endregion
    }
}
