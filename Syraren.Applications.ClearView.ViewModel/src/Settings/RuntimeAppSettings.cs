/*
 * Keeps the process-wide expert-mode flag in one shared instance and announces each real change
 * through a weak event; the flag starts from a freshly defaulted settings object.
 */
using System;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Settings;

internal class RuntimeAppSettings : IDisposable
{
    /// <summary>
    /// Created once, when the type is first used; the constructor is private, so this is the only
    /// instance.
    /// </summary>
    public static RuntimeAppSettings Instance { get; } = new RuntimeAppSettings();
    
    private RuntimeAppSettings()
    {
        // A new settings object holds only defaults, with an empty AdditionalOptions, so this
        // evaluates to false.
        m_expertMode = new PersistentAppSettings().SoftwareDeveloper();
    }

    public IWeakEvent<EventArgs> ExpertModeChanged => m_expertModeChanged;
    public bool ExpertMode
    {
        get => m_expertMode;
        set
        {
            // Setting the same value again raises nothing.
            if (m_expertMode != value)
            {
                m_expertMode = value;
                m_expertModeChanged.Invoke(this, EventArgs.Empty);
            }
        }
    }

    private bool m_expertMode;
    private readonly WeakEvent<EventArgs> m_expertModeChanged = new WeakEvent<EventArgs>();

    #region IDisposable Implementation
    private bool m_disposed;

    protected virtual void Dispose(bool disposing)
    {
        // Repeat calls do nothing; the event is disposed only on the first call made with
        // disposing set to true.
        if (!m_disposed)
        {
            if (disposing)
            {
                m_expertModeChanged.Dispose();
            }

            m_disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
