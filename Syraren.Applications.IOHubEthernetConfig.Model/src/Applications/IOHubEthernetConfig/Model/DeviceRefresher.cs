/*
 * Runs at most one device refresh at a time on the task runner and reports its progress through
 * three weak events. Refresh raises DevicesRefreshBegin on the caller's thread and then queues
 * DevicesRefreshExecute. DevicesRefreshEnd follows whether the execute handlers finish normally or
 * the error callback runs.
 */
using System;
using Syraren.Applications.IOHubEthernetConfig.Model.Locking;
using Syraren.Applications.IOHubEthernetConfig.Model.Threading;
using Syraren.Utilities.WeakEvents;
using Lock = System.Threading.Lock;

namespace Syraren.Applications.IOHubEthernetConfig.Model;

internal sealed class DeviceRefresher : IDisposable
{
    private readonly IAsyncTaskRunner m_taskRunner;

    public DeviceRefresher(IAsyncTaskRunner taskRunner)
    {
        m_taskRunner = taskRunner;
    }

    internal void Refresh()
    {
        using (m_lock.EnterScope())
        {
            // The flag is tested and set under m_lock, so two callers cannot queue two refreshes.
            if (!Refreshing)
            {
                Refreshing = true;
                m_devicesRefreshBegin.Invoke(this, EventArgs.Empty);
                m_taskRunner.QueueTask(() =>
                {
                    m_devicesRefreshExecute.Invoke(this, EventArgs.Empty);
                    OnRefreshComplete();
                }, TaskCategory.NETWORK, () => !m_disposed, 0, null, e =>
                {
                    // The error callback also clears the flag and raises the end event, so a
                    // failed refresh does not leave Refreshing set and turn every later Refresh
                    // into a no-op.
                    OnRefreshComplete();
                    return false;
                });
            }
        }
    }

    private void OnRefreshComplete()
    {
        // Uses the same lock as Refresh, so a new refresh cannot begin between clearing the flag
        // and raising the end event.
        using (m_lock.EnterScope())
        {
            Refreshing = false;
            m_devicesRefreshEnd.Invoke(this, EventArgs.Empty);
        }
    }

    public bool Refreshing { get; private set; }
    private readonly WeakEvent<EventArgs> m_devicesRefreshBegin = new();
    public IWeakEvent<EventArgs> DevicesRefreshBegin => m_devicesRefreshBegin;

    private readonly WeakEvent<EventArgs> m_devicesRefreshExecute = new();
    public IWeakEvent<EventArgs> DevicesRefreshExecute => m_devicesRefreshExecute;

    private readonly WeakEvent<EventArgs> m_devicesRefreshEnd = new();
    public IWeakEvent<EventArgs> DevicesRefreshEnd => m_devicesRefreshEnd;

    private bool m_disposed;
    private readonly Lock m_lock = new();

    private void Dispose(bool disposing)
    {
        if (!m_disposed)
        {
            if (disposing)
            {
                m_devicesRefreshBegin.Dispose();
                m_devicesRefreshExecute.Dispose();
                m_devicesRefreshEnd.Dispose();
            }

            m_disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
