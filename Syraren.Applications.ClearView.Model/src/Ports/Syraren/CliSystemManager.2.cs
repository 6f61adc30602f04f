/*
 * Owns the library's system manager as a singleton and turns up to three configured port names
 * into CliPort networks. It opens and closes them, and closes and reopens them for flash mode.
 * Library callbacks come back through it: a network change goes to the port at that address, which
 * processes its queued codes before NetworkChanged is raised. A cache invalidation requests a full
 * refresh from the matching node refresher. Methods that replace or read the port set lock on the
 * library manager object.
 */
using Microsoft.Extensions.Logging;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Polling;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    internal class CliSystemManager : ICliSystemManager, IDisposable
    {
        #region Fields
        private readonly WeakEvent<NetworkChangedEventArgs> m_networkChanged = new WeakEvent<NetworkChangedEventArgs>();
        /// <summary>
        /// A fresh source per ConfigureNetworkPorts; its token goes to every CliPort, so cancelling
        /// it in CloseAll stops all their pollers.
        /// </summary>
        private CancellationTokenSource m_pollingCTS;
        /// <summary>
        /// List position equals the hub index given to the library, which callbacks use as the net
        /// address.
        /// </summary>
        private IList<CliPort> m_ports = new List<CliPort>();
        private readonly cliISystemManager m_cliSystemManager;
        private readonly ILogger<CliSystemManager> m_logger = LoggerFactorySingleton.Instance.CreateLogger<CliSystemManager>();
        /// <summary>
        /// While set, network-changed callbacks are logged but not forwarded.
        /// </summary>
        private bool m_flashing = false;
        #endregion
        #region Construction
        private CliSystemManager() : this(new cliSystemManager()) { }

        internal CliSystemManager(cliISystemManager cliSysMgr)
        {
            m_cliSystemManager = cliSysMgr;
            // No return follows the shutdown request, so the callbacks below are still registered.
            if (!m_cliSystemManager.UserSettingsXmlLoaded())
            {
                m_logger.LogInformation("No user settings XML found");
                MessageBox.Show("There are important files missing from ClearView!" +
                                "\n\nTo fix this issue please uninstall ClearView then navigate to www.vendor.example/downloads to " +
                                "download and reinstall the latest version of ClearView." +
                                "\n\nClick OK to close ClearView.",
                                "Files Missing",
                                MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK,
                                MessageBoxOptions.DefaultDesktopOnly);
                Application.Current.Shutdown();
            }
            m_cliSystemManager.NetworkChangedHandler((address, online) =>
            {
                m_logger.LogInformation($"Network changed. address={address}, online={online}.");
                if (!m_flashing)
                    OnNetworkChanged(address, online);
            });

            m_cliSystemManager.InvalidateCacheHandler(CliSystemManager_InvalidateCacheHandler);
        }
        #endregion

        #region Singleton Access
        public static CliSystemManager Instance { get; } = new CliSystemManager();
        #endregion

        #region INetworkManager (Properties/Methods)
        public IWeakEvent<NetworkChangedEventArgs> NetworkChanged => m_networkChanged;

        /// <summary>
        /// Example: five names give invalidateNetCount true; the first three get hub indices 0, 1
        /// and 2 and are marked NetCountInvalid, so each of their change codes reports NetOverload,
        /// while the fourth and fifth are ignored.
        /// </summary>
        public void ConfigureNetworkPorts(IEnumerable<string> ports, cliNetworkRates netRate)
        {
            lock (m_cliSystemManager)
            {
                bool invalidateNetCount = false;
                if (ports.Count() > 3)
                {
                    invalidateNetCount = true;
                }

                // create new network port objects
                m_ports = new List<CliPort>();
                m_pollingCTS = new CancellationTokenSource();

                uint index = 0;
                foreach (string port in ports)
                {
                    // index counts every name, so only the first three are registered.
                    if (index < 3)
                    {
                        m_cliSystemManager.ComPortHub(index, port, netRate);
                        m_ports.Add(new CliPort(port, m_cliSystemManager.Ports((int)index), m_pollingCTS.Token) { NetCountInvalid = invalidateNetCount });
                    }
                    ++index;
                }

                // open the ports
                try
                {
                    m_cliSystemManager.PortsOpen(Math.Min(m_ports.Count(),3));
                }
                catch (cnException e)
                {
                    // Error codes whose upper 24 bits equal 0x80040700 are logged as information
                    // and others as errors; no open failure is rethrown.
                    if (((uint)e.ErrorCode & 0xFFFFFF00) == 0x80040700)
                        m_logger.LogInformation("ConfigureNetworkPorts: Error " + e.Message);
                    else
                        m_logger.LogError("ConfigureNetworkPorts: Error " + e.Message);
                }
                catch (Exception e)
                {
                    m_logger.LogInformation("ConfigureNetworkPorts: Error " + e.Message);
                }
            }
        }

        /// <summary>
        /// Cancels the pollers before closing ports; nulling the source makes a second call skip
        /// the cancel.
        /// </summary>
        public void CloseAll()
        {
            lock (m_cliSystemManager)
            {
                // Cancel background polling from ports / nodes
                m_pollingCTS?.Cancel();
                m_pollingCTS = null;

                // Now close all ports and nodes
                m_cliSystemManager.PortsClose();
            }
        }
        internal void EnterFlashMode()
        {
            lock(m_cliSystemManager)
            {
                // Set before PortsClose, so network-changed callbacks from then on are not
                // forwarded.
                m_flashing = true;
                m_cliSystemManager.PortsClose();
            }    
        }
        /// <summary>
        /// Reopens as many ports as ConfigureNetworkPorts registered, with the same error handling.
        /// </summary>
        internal void ExitFlashMode()
        {
            lock (m_cliSystemManager)
            {
                m_flashing = false;
                try
                {
                    m_cliSystemManager.PortsOpen(Math.Min(m_ports.Count(), 3));
                }
                catch (cnException e)
                {
                    if (((uint)e.ErrorCode & 0xFFFFFF00) == 0x80040700)
                        m_logger.LogInformation("ConfigureNetworkPorts: Error " + e.Message);
                    else
                        m_logger.LogError("ConfigureNetworkPorts: Error " + e.Message);
                }
                
                catch (Exception e)
                {
                    m_logger.LogInformation("ConfigureNetworkPorts: Error " + e.Message);
                }
            }
            
        }
        public IEnumerable<INetwork> GetPorts()
        {
            lock (m_cliSystemManager)
            {
                // Returns the live list; ConfigureNetworkPorts and Dispose replace it rather than
                // change it, so a caller's reference stays on the old set.
                return m_ports;
            }
        }
        #endregion

        #region Event Publishers
        /// <summary>
        /// The port processes its queued change codes before listeners receive NetworkChanged,
        /// whose flag is true for any nonzero online value.
        /// </summary>
        protected virtual void OnNetworkChanged(ushort address, ushort online)
        {
            INetwork port = m_ports[address];
            port.ProcessNetChangedEvent();
            // Send the network changed back
            m_networkChanged.Invoke(this, new NetworkChangedEventArgs(port, online != 0));
        }

        /// <summary>
        /// Takes no manager lock; each port takes its own net-change lock.
        /// </summary>
        public void SignalNetChanging()
        {
            for (int index = 0; index < m_ports.Count; index++)
            {
                m_ports[index].SignalNetChanging();
            }
        }

        private void CliSystemManager_InvalidateCacheHandler(ushort net, ushort node)
        {
            // Nets with no configured port are ignored.
            if (net >= m_ports.Count)
                return;

            InvalidateNodeCacheFunc(m_ports[net], node);
        }

        /// <summary>
        /// Stops at the first NodeRefresher whose node number matches; with no match nothing is
        /// refreshed.
        /// </summary>
        private static void InvalidateNodeCacheFunc(INetwork port, ushort nodeIndex)
        {
            foreach (var nodeRefresher in port.NetRefresher.NestedRefreshers)
            {
                if (nodeRefresher is NodeRefresher refresher && refresher.Node.Address.Node == nodeIndex)
                {
                    refresher.RequestFullRefresh();    
                    break;
                }                    
            }
        }

        #endregion
        #region IDisposable
        public void Dispose()
        {
            // Detaches the network-changed callback before closing and clearing the ports.
            m_cliSystemManager.NetworkChangedHandler(null);
            CloseAll();
            m_ports = new CliPort[0];
            m_networkChanged.Dispose();
        }
        #endregion
    }
}
