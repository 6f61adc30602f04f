/*
 * Owns the single native system manager and every CliPort built on it. ConfigureNetworkPorts hubs
 * up to three serial ports and opens them. Native network change callbacks become queued closures
 * that one background loop runs one at a time, so a CliPort's ProcessNetChangedEvent, the
 * NetworkChanged event and the poller restarts never overlap. Port configuration, closing and
 * flash mode all lock on the native manager object, and change callbacks are dropped while
 * flashing. Dispose stops the loop, detaches the native callbacks, closes the ports and disposes
 * the native manager, in that order.
 */
using sFndCLIWrapper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Polling;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    /// <summary>
    /// A wrapper class around the native cliSystemManager.  This class manages the Singleton pattern for the cliSystemManager
    /// class and provides access to it's wrapped instance.
    /// </summary>
    /// <remarks>Intentionally a private parameterless constructor so the original CliSystemManager cannot be accessed without going through this class.</remarks>
    internal class CliSystemManager : ICliSystemManager
    {
        private CliSystemManager() : this(new cliSystemManager())
        {
        }

        /// <summary>
        /// Created once, when the class is first used, and shared for the life of the process.
        /// </summary>
        public static CliSystemManager Instance { get; } = new CliSystemManager();

        // The weak event to send network changed events.
        private readonly WeakEvent<NetworkChangedEventArgs> m_networkChanged = new WeakEvent<NetworkChangedEventArgs>();

        /// <summary>
        /// Replaced on each ConfigureNetworkPorts call and cancelled by CloseAllPorts; every
        /// CliPort and poller made in that call shares its token.
        /// </summary>
        private CancellationTokenSource m_pollingCTS;

        /// <summary>
        /// A port's position in this list equals its native port index and the network number used
        /// in change and cache callbacks.
        /// </summary>
        private IList<CliPort> m_ports = new List<CliPort>();
        private readonly cliISystemManager m_cliSystemManager;
        /// <summary>
        /// True between EnterFlashMode and ExitFlashMode; while true, network change callbacks are
        /// logged but not queued.
        /// </summary>
        private bool m_flashing;
        private bool m_disposed;
        private readonly Task m_processingTaskNet;

        // Queue of network change events to process in order, and the signal that wakes the processing loop.
        private readonly ConcurrentQueue<Func<Task>> m_taskQueue = new ConcurrentQueue<Func<Task>>();
        /// <summary>
        /// Counts queued events: each enqueue releases once, so the loop wakes once per event.
        /// </summary>
        private readonly SemaphoreSlim m_signal = new SemaphoreSlim(0);
        /// <summary>
        /// Guards enqueue, dequeue and clearing together, so ClearNetEventQueue cannot interleave
        /// with a single enqueue or dequeue.
        /// </summary>
        private readonly object m_queueLock = new object();
        /// <summary>
        /// Cancelled only by Shutdown, which ends the processing loop.
        /// </summary>
        private readonly CancellationTokenSource m_cts = new CancellationTokenSource();

        /// <summary>
        /// True while any change is still waiting; the one being processed has already been
        /// dequeued and does not count.
        /// </summary>
        public bool NetEventsPresent => !m_taskQueue.IsEmpty;

        /// <summary>
        /// This constructor accepts the instance of the cliSystemManager and injects that instance into this
        /// constructor so it can be wrapped.  This is done so the original cliSystemManager class can be mocked out during
        /// unit testing.
        /// </summary>
        /// <param name="cliSysMgr"></param>
        internal CliSystemManager(cliISystemManager cliSysMgr)
        {
            m_cliSystemManager = cliSysMgr;

            // The processing loop starts before the settings check below, so it is already running
            // if the application is told to shut down.
            m_processingTaskNet = Task.Run(() => ProcessQueueAsync(m_cts.Token));

            // Without the user settings file a blocking error box is shown and the WPF application
            // is asked to shut down; construction still runs to the end afterwards.
            if (!m_cliSystemManager.UserSettingsXmlLoaded())
            {
                TekLogger.LogInfo("No user settings XML found. Missing file: Syraren User Settings.xml");
                System.Windows.MessageBox.Show("There are important files missing from ClearView!\n\n" +
                    "To fix this issue please uninstall ClearView then navigate to motion-vendor.example/downloads to download and reinstall the latest version of ClearView.\n\n" +
                    "Click OK to close ClearView.",
                    "Files Missing", MessageBoxButton.OK, MessageBoxImage.Error,
                    MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                Application.Current.Shutdown();
            }

            // The native layer reports a port index and a zero or nonzero online flag; during
            // flash mode these are dropped instead of queued.
            m_cliSystemManager.NetworkChangedHandler(delegate (ushort address, ushort online)
            {
                TekLogger.LogInfo($"Network changed. address={address}, online={online}.");
                if (!m_flashing)
                {
                    OnNetworkChanged(address, online);
                }
            });

            m_cliSystemManager.InvalidateCacheHandler(CliSystemManager_InvalidateCacheHandler);
        }

        public IWeakEvent<NetworkChangedEventArgs> NetworkChanged => m_networkChanged;

        public void ConfigureNetworkPorts(IEnumerable<string> ports, cliNetworkRates netRate)
        {
            // Lock while setting ports as during a net change update this will potentially get called again so take care to not
            // re-enter the same code segments multiple times.
            lock (m_cliSystemManager)
            {
                bool netOverloaded = false;
                // Example: with five names, every CliPort created is marked NetCountInvalid, only
                // the first three are hubbed and wrapped, and PortsOpen is asked for three.
                if (ports.Count() > 3)
                {
                    netOverloaded = true;
                }

                // Each call starts a fresh port list and a fresh polling token source.
                m_ports = new List<CliPort>();
                m_pollingCTS = new CancellationTokenSource();
                // Counts every name, including skipped ones, so native index i always pairs with
                // the i-th name.
                uint port = 0;

                foreach (string portName in ports)
                {
                    if (port < 3)
                    {
                        m_cliSystemManager.ComPortHub(port, portName, netRate); // Port hub the serial port.
                        m_ports.Add(new CliPort(portName, m_cliSystemManager.Ports((int)port), m_pollingCTS.Token) { NetCountInvalid = netOverloaded });
                    }
                    port++;
                }

                try
                {
                    var portsCount = 0;
                    if (m_ports != null && m_ports.Count > 0)
                    {
                        // Never more than three, matching the ports created above; an empty list
                        // opens none.
                        portsCount = Math.Min(m_ports.Count, 3);
                    }
                    m_cliSystemManager.PortsOpen(portsCount);   // Physically open the ports
                }
                catch (cnException ex)
                {
                    // Check for 0x800407xx errors
                    if (((int)ex.ErrorCode & unchecked((int)0xFFFFFF00)) == unchecked((int)0x80040700))
                    {
                        TekLogger.LogInfo($"ConfigureNetworkPorts: Error {ex.Message}");
                    }
                    else
                    {
                        TekLogger.LogError($"ConfigureNetworkPorts: Error {ex.Message}");
                    }
                }
                catch (Exception ex)
                {
                    // Open failures are logged and not rethrown, so the caller gets no exception.
                    TekLogger.LogInfo($"ConfigureNetworkPorts: Error {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Tells the net event processing task to wrap up and cleans up.
        /// </summary>
        private void Shutdown()
        {
            TekLogger.LogInfo($"Shutting down all task queues...");
            m_cts.Cancel();
            // The extra release wakes a loop that is blocked on the semaphore, so it sees the
            // cancellation.
            m_signal.Release(); // Kick loops out of waiting on signal
            // Pending events are dropped; an action that is already running receives no token and
            // is not interrupted.
            ClearNetEventQueue();
            TekLogger.LogInfo($"All task queues shut down.");
        }

        /// <summary>
        /// Single consumer: each action is awaited before the next is taken, so network changes are
        /// handled strictly in the order they were enqueued.
        /// </summary>
        private async Task ProcessQueueAsync(CancellationToken token)
        {
            try
            {
                while (true)
                {
                    // Throws OperationCanceledException once the token is cancelled, which leaves
                    // the loop.
                    await m_signal.WaitAsync(token);

                    Func<Task> action = null;
                    lock (m_queueLock)
                    {
                        // Can be null if queue is empty
                        m_taskQueue.TryDequeue(out action);
                    }

                    // A wake with nothing queued, for example after the queue was cleared, just
                    // loops back to waiting.
                    if (action != null)
                    {
                        try
                        {
                            await action();
                        }
                        catch (Exception ex)
                        {
                            // Errors are logged per event, so one failing change does not stop
                            // later ones.
                            TekLogger.LogError($"Error in task queue: {ex}");
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                TekLogger.LogWarn($"Task Queue processing cancelled.");
            }

            // Anything still queued when the loop exits is discarded.
            ClearNetEventQueue();

            TekLogger.LogInfo($"Exiting task Queue loop.");
        }

        /// <summary>
        /// Close all the ports and stops polling on the nodes
        /// </summary>
        public void CloseAllPorts()
        {
            lock (m_cliSystemManager)
            {
                // Stops the CliPorts and pollers created by the last ConfigureNetworkPorts call;
                // after the first call the token source is null, so a second call goes straight to
                // PortsClose.
                m_pollingCTS?.Cancel();
                m_pollingCTS?.Dispose();
                m_pollingCTS = null;
                m_cliSystemManager.PortsClose();
            }
        }

        /// <summary>
        /// This method prepares the application for flash mode.
        /// 
        /// To avoid redundant code execution in this class we make the Flash Loader
        /// do most of the flash logic
        /// </summary>
        internal void EnterFlashMode()
        {
            lock (m_cliSystemManager)
            {
                // Set before PortsClose, so change callbacks caused by closing the ports are
                // already dropped.
                m_flashing = true;
                m_cliSystemManager.PortsClose();
            }
        }

        /// <summary>
        /// This method restores network change handling and reopens the ports after flash mode
        /// has completed.
        /// 
        /// To avoid redundant code execution in this class we make the Flash Loader
        /// do most of the flash logic
        /// </summary>
        internal void ExitFlashMode()
        {
            lock (m_cliSystemManager)
            {
                // Cleared before reopening, so the changes caused by reopening are queued again.
                m_flashing = false;
                try
                {
                    // Reopens the same number of ports that ConfigureNetworkPorts opened, at most
                    // three.
                    m_cliSystemManager.PortsOpen(Math.Min(m_ports.Count, 3));
                }
                catch (cnException ex)
                {
                    // Check for 0x800407xx errors
                    if (((int)ex.ErrorCode & unchecked((int)0xFFFFFF00)) == unchecked((int)0x80040700))
                    {
                        TekLogger.LogInfo($"ConfigureNetworkPorts: Error {ex.Message}");
                    }
                    else
                    {
                        TekLogger.LogError($"ConfigureNetworkPorts: Error {ex.Message}");
                    }
                }
                catch (Exception ex)
                {
                    TekLogger.LogInfo($"ConfigureNetworkPorts: Error {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Gets all the Ports available from the CliSystemManager
        /// 
        /// the "port" returned will contain the nodes.
        /// </summary>
        /// <returns>the collection of CliPorts</returns>
        public IEnumerable<INetwork> GetPorts()
        {
            lock (m_cliSystemManager)
            {
                // Returns the list object itself; a later ConfigureNetworkPorts assigns a new list
                // instead of changing this one.
                return m_ports;
            }
        }

        /// <summary>
        /// Runs on the queue loop, one call at a time.
        /// </summary>
        private async Task ProcessNetworkChanged(ushort address, ushort online)
        {
            TekLogger.LogInfo("Calling thread ID: " + Thread.CurrentThread.ManagedThreadId.ToString());

            // Addresses beyond the configured ports are only logged.
            if (m_ports.Count > address)
            {
                INetwork network = m_ports[address];
                // Polling is stopped before the nodes are rebuilt or disposed.
                network.Poller.Cancel();
                network.ProcessNetChangedEvent();
                // The online flag comes from the native callback, not from network.Online after
                // processing.
                m_networkChanged.Invoke(this, new NetworkChangedEventArgs(network, online != 0));

                // Restart polling
                if (network.Online)
                {
                    // After an online rebuild, Poller is the new poller created in UpdateNodes, so
                    // that one is restarted; an offline network stays stopped.
                    network.Poller.Restart();
                }
            }
            else
            {
                // This can occur when connexted via CC FTDI adapter because the ports don't get disposed and recreated because the net event is ignored.
                TekLogger.LogError("Port not here to accept event. Port count: " + m_ports.Count.ToString());
            }
        }


        /// <summary>
        /// Clears network events out of the queue
        /// </summary>
        private void ClearNetEventQueue()
        {
            lock (m_queueLock)
            {
                while (m_taskQueue.TryDequeue(out _))
                {
                }
            }
            TekLogger.LogInfo("Cleared net events queue.");
        }

        /// <summary>
        /// A route to invoke from when the network changed event fires.  This is so
        /// a developer can add a call to this method when debugging and validate
        /// if the events are coming into the ClearView Wrapper.
        /// </summary>
        protected virtual void OnNetworkChanged(ushort address, ushort online)
        {
            // Schedule the task to process on the task queue
            lock (m_queueLock)
            {
                // The address and online values are captured per call, so each queued closure
                // replays its own callback.
                m_taskQueue.Enqueue(async () => await ProcessNetworkChanged(address, online));

            }

            TekLogger.LogInfo($"Task enqueued. Count: {m_taskQueue.Count}");

            // Released after the enqueue, so the loop never wakes before the item is in the queue.
            m_signal.Release();
        }

        public void SignalNetChanging()
        {
            // Marks every current port, so each one ignores Unknown codes until the controller
            // change has been processed.
            for (int i = 0; i < m_ports.Count; i++)
            {
                m_ports[i].SignalNetChanging();
            }
        }

        void CliSystemManager_InvalidateCacheHandler(ushort net, ushort node)
        {
            // Out-of-range network numbers are ignored.
            if (net < m_ports.Count)
            {
                InvalidateNodeCacheFunc(m_ports[net], node);
            }
        }

        static void InvalidateNodeCacheFunc(INetwork port, ushort nodeIndex)
        {
            // Only the first NodeRefresher whose node index matches is asked for a full refresh.
            foreach (var refresher in port.NetRefresher.NestedRefreshers)
            {
                if (refresher is NodeRefresher nodeRefresh && nodeRefresh.Node.Address.Node == nodeIndex)
                {
                    nodeRefresh.RequestFullRefresh();
                    break;
                }
            }
        }

        #region IDisposible Implementation

        // Dispose taken from http://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.100).aspx
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Clean up managed ressources.
                Shutdown();
                // The callbacks are replaced with null after the queue has stopped and before the
                // ports close.
                m_cliSystemManager.NetworkChangedHandler(null);
                m_cliSystemManager.InvalidateCacheHandler(null);

                CloseAllPorts();
                m_networkChanged.Dispose();
                // The native manager is disposed last, after its ports are closed.
                m_cliSystemManager.Dispose();
            }

            // Clean up native ressources.
            m_disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
