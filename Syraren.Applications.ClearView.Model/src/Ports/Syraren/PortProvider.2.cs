/*
 * Decides which serial ports the CLI system manager configures as networks, and tells listeners
 * when that set changes. Two SystemPorts watchers report SC hub and diagnostic devices. When no
 * ports are requested, the auto-detected list is used, preferring diagnostic ports and falling
 * back to SC hub ports. Setting PortsRequested, or a device change that alters the detected list,
 * runs UpdatePorts; it closes all ports, configures the chosen list, and raises PortsChanging
 * before and PortsChanged after. The constructor only fills the detected list, and after Dispose,
 * UpdatePorts and GetPorts throw InvalidOperationException.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    internal class PortProvider : IPortProvider, IDisposable
    {
        /// <summary>
        /// Every ConfigureNetworkPorts call in this class uses this rate.
        /// </summary>
        internal const sFndCLIWrapper.cliNetworkRates DEFAULT_NETWORK_RATE = sFndCLIWrapper.cliNetworkRates.cliNetRate460800;

        // Lock on this object for all interaction that changes values
        private readonly object m_lock = new object();

        /// <summary>
        /// Holds a copy of each value assigned to PortsRequested; an empty list means auto-detect.
        /// </summary>
        private IList<string>               m_portsRequested = new List<string>();
        /// <summary>
        /// Null until the constructor's first UpdateAutoDetectPorts call.
        /// </summary>
        private IList<string>               m_autoDetectPorts;
        /// <summary>
        /// Refers to whichever list UpdatePorts last chose; it is not a copy.
        /// </summary>
        private IList<string>               m_isOnlinePorts = new List<string>();
        private readonly SystemPorts        m_scHubSystemPorts;
        private readonly SystemPorts        m_diagnosticSystemPorts;
        private readonly ICliSystemManager  m_cliSystemManager;
        private readonly WeakEvent<PortsEventArgs> m_portsChanged = new WeakEvent<PortsEventArgs>();
        private readonly WeakEvent<EventArgs> m_portsChanging = new WeakEvent<EventArgs>();
        private bool m_isDisposed;

        /// <summary>
        /// Returns true and stores the new list when it differs in count or at any position. Order
        /// matters, so ["COM3","COM4"] followed by ["COM4","COM3"] counts as a change.
        /// </summary>
        [MemberNotNull(nameof(m_autoDetectPorts))]
        private bool UpdateAutoDetectPorts()
        {
            lock (m_lock)
            {
                IList<string> ports = m_diagnosticSystemPorts.GetPortNames();
                // SC hub ports are used only when no diagnostic port is present.
                if (!ports.Any())
                {
                    ports = m_scHubSystemPorts.GetPortNames();
                }

                // On the first call the stored list is null, so the null-conditional count differs
                // and the list is set.
                if (ports.Count != m_autoDetectPorts?.Count)
                {
                    m_autoDetectPorts = ports;
                    return true;
                }

                for (int i = 0; i < ports.Count; i++)
                {
                    if (m_autoDetectPorts[i] != ports[i])
                    {
                        m_autoDetectPorts = ports;
                        return true;
                    }
                }

                return false;
            }
        }

        public PortProvider()
            : this(CliSystemManager.Instance) { }

        public PortProvider(ICliSystemManager cliSystemManager)
        {
            m_cliSystemManager = cliSystemManager;

            m_scHubSystemPorts = new SystemPorts(
                PortStringDictionary.PortStrings[PortStringKey.SYRAREN_SC_HUB_COM_DEVICE_SEARCH],
                PortStringDictionary.PortStrings[PortStringKey.SYRAREN_SC_HUB_REGISTRY_SEARCH]
            );

            m_diagnosticSystemPorts = new SystemPorts(
                PortStringDictionary.PortStrings[PortStringKey.SYRAREN_DIAGNOSTIC_COM_DEVICE_SEARCH],
                PortStringDictionary.PortStrings[PortStringKey.SYRAREN_DIAGNOSTIC_PORT_REGISTRY_SEARCH]
            );

            m_scHubSystemPorts.ComPortsChanged.AddHandler(SystemPorts_PortsChanged);
            m_diagnosticSystemPorts.ComPortsChanged.AddHandler(SystemPorts_PortsChanged);

            m_scHubSystemPorts.StartDeviceWatcher();
            m_diagnosticSystemPorts.StartDeviceWatcher();

            // Fills the detected list, which satisfies its non-null requirement; no ports are
            // configured here.
            UpdateAutoDetectPorts();
        }

        public IWeakEvent<PortsEventArgs> PortsChanged => m_portsChanged;

        public IWeakEvent<EventArgs> PortsChanging => m_portsChanging;

        protected virtual void OnPortsChanged(PortsEventArgs e) => m_portsChanged.Invoke(this, e);
        
        protected virtual void OnPortsChanging(EventArgs e) => m_portsChanging.Invoke(this, e);

        public IEnumerable<string> PortsRequested
        {
            get => m_portsRequested;
            [MemberNotNull(nameof(m_portsRequested))]
            set
            {
                // ToList copies the sequence, so later changes to the caller's collection have no
                // effect.
                m_portsRequested = value.ToList();

                // If there are no ports requested, tell SystemPorts instances to run a new enumeration to be sure the
                //      in-use ports are up-to-date in case events were missed
                if (!m_portsRequested.Any())
                {
                    // Force re-initialize ports
                    UpdateAutoDetectPorts();
                }

                // Runs on every assignment, even one equal to the current value, so all ports are
                // closed and reconfigured.
                UpdatePorts();
            }
        }

        private void UpdatePorts()
        {
            AssertNotDisposed(nameof(UpdatePorts));

            lock (m_lock)
            {
                // Requested ports replace detection entirely.
                if (!m_portsRequested.Any())
                {
                    m_isOnlinePorts = m_autoDetectPorts;
                }
                else
                {
                    m_isOnlinePorts = m_portsRequested;
                }

                // Listeners are told before the ports close.
                OnPortsChanging(EventArgs.Empty);
                m_cliSystemManager.SignalNetChanging();
                // Every port is closed before the new list is configured, so even unchanged ports
                // are reopened.
                m_cliSystemManager.CloseAll();
                m_cliSystemManager.ConfigureNetworkPorts(m_isOnlinePorts, DEFAULT_NETWORK_RATE);
            }

            // Raised outside the lock, carrying the manager's ports after reconfiguration;
            // GetPorts takes the lock again.
            OnPortsChanged(new PortsEventArgs(GetPorts()));
        }

        private void SystemPorts_PortsChanged(object? sender, ComPortChangedEventArgs e)
        {
            // Enumeration events are ignored, and so is any change while ports are requested, so
            // requested ports stay fixed whatever devices come and go.
            if (e.IsEnumeration || m_portsRequested.Any())
            {
                return;
            }

            // Reconfigures only when the detected list actually changed, so the ports are not
            // closed and reopened without need.
            if (UpdateAutoDetectPorts())
            {
                UpdatePorts();
            }
        }

        public void Dispose()
        {
            // Set first so any later UpdatePorts or GetPorts call fails at once.
            m_isDisposed = true;
            // Handlers are removed before the watchers are disposed, so a device event cannot
            // start UpdatePorts during teardown.
            m_scHubSystemPorts.ComPortsChanged.RemoveHandler(SystemPorts_PortsChanged);
            m_diagnosticSystemPorts.ComPortsChanged.RemoveHandler(SystemPorts_PortsChanged);

            m_cliSystemManager.CloseAll();
            m_scHubSystemPorts.Dispose();
            m_diagnosticSystemPorts.Dispose();
        }

        public IEnumerable<INetwork> GetPorts()
        {
            AssertNotDisposed(nameof(GetPorts));

            lock (m_lock)
            {
                return m_cliSystemManager.GetPorts();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the caller's name when no argument is given; the callers here
        /// pass it explicitly.
        /// </summary>
        private void AssertNotDisposed([CallerMemberName] string callerName = "")
        {
            if(m_isDisposed)
            {
                throw new InvalidOperationException($"PortProvider has been disposed, cannot {callerName}");
            }
        }
    }
}
