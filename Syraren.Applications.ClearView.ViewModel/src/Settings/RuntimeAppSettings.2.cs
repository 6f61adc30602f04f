/*
 * Holds one shared expert-mode flag for the whole running app, reached through Instance. The flag
 * starts from the stored developer setting. Assigning a new value raises ExpertModeChanged, and
 * disposing releases that event.
 */
using System;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Settings
{

    internal class RuntimeAppSettings : IDisposable
    {
        internal static RuntimeAppSettings Instance { get; } = new RuntimeAppSettings();

        bool                    m_expertMode;
        readonly WeakEvent< EventArgs >     m_expertModeChanged = new WeakEvent< EventArgs >();
        bool                    m_disposed;

        RuntimeAppSettings()
        {
            // The stored flag is read only once, here; nothing else shown rereads it, so later
            // stored changes never reach ExpertMode.
            m_expertMode = new PersistentAppSettings().SoftwareDeveloper();
        }

        public IWeakEvent< EventArgs >  ExpertModeChanged   => m_expertModeChanged;

        public bool     ExpertMode
        {
            get => m_expertMode;
            set
            {
                // Equal values are skipped, so listeners hear only real changes, such as false to
                // true.
                if (m_expertMode != value)
                {
                    m_expertMode = value;
                    m_expertModeChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }

        protected virtual void  Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // With m_disposed set, every Dispose call after the first does nothing.
                if (disposing)
                    m_expertModeChanged.Dispose();

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
