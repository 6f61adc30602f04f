/*
 * Decides which serial ports the CLI system manager keeps open and tells listeners when the set of
 * networks changes. If the caller has requested ports, those are used. If not, the ports come from
 * two device watchers, with diagnostic ports taking precedence over SC hub ports. Watcher events
 * re-run detection, and they reconfigure the ports only when no explicit list is set and the
 * detected list actually differs. Every reconfiguration signals that the net is changing, closes
 * all ports, opens the chosen ports at the default rate and then raises PortsChanged. m_lock
 * serialises the list swaps and the manager calls.
 */
using Syraren.Utilities.WeakEvents;
using sFnd = sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

#nullable enable

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
	internal class PortProvider : IPortProvider, IDisposable
	{
		private readonly WeakEvent<PortsEventArgs> m_portsChanged = new();
		private readonly object m_lock = new();
		private bool m_disposed;
		private readonly SystemPorts m_scHubSystemPorts;
		private readonly SystemPorts m_diagnosticSystemPorts;
		private readonly ICliSystemManager m_cliSystemManager;
		/// <summary>
		/// Filled by UpdateAutoDetectPorts, which the constructor calls, so it is never null after
		/// construction.
		/// </summary>
		private IList<string> m_autoDetectPorts = null!;
		/// <summary>
		/// An empty list means auto-detect mode; only the PortsRequested setter replaces it.
		/// </summary>
		private IList<string> m_portsRequested = new List<string>();
		/// <summary>
		/// The list last handed to ConfigureNetworkPorts; it is the same list object as either
		/// m_portsRequested or m_autoDetectPorts.
		/// </summary>
		private IList<string> m_isOnlinePorts = new List<string>();
		internal const sFnd.cliNetworkRates DEFAULT_NETWORK_RATE = sFnd.cliNetworkRates.MN_BAUD_24X;

		public PortProvider() : this(CliSystemManager.Instance)
		{
		}

		public PortProvider(ICliSystemManager cliSystemManager)
		{
			m_cliSystemManager = cliSystemManager;

			m_scHubSystemPorts = new SystemPorts(PortStringDictionary.PortStrings[PortStringKey.SYRAREN_SC_HUB_COM_DEVICE_SEARCH],
												 PortStringDictionary.PortStrings[PortStringKey.SYRAREN_SC_HUB_REGISTRY_SEARCH]);
			m_diagnosticSystemPorts = new SystemPorts(PortStringDictionary.PortStrings[PortStringKey.SYRAREN_DIAGNOSTIC_COM_DEVICE_SEARCH],
													  PortStringDictionary.PortStrings[PortStringKey.SYRAREN_DIAGNOSTIC_PORT_REGISTRY_SEARCH]);

			// Handlers are attached before the watchers start, so change events raised once
			// watching begins have a subscriber; the constructor only detects ports and does not
			// open them.
			m_scHubSystemPorts.ComPortsChanged.AddHandler(SystemPorts_PortsChanged);
			m_diagnosticSystemPorts.ComPortsChanged.AddHandler(SystemPorts_PortsChanged);

			m_scHubSystemPorts.StartDeviceWatcher();
			m_diagnosticSystemPorts.StartDeviceWatcher();

			UpdateAutoDetectPorts();
		}

		/// <summary>
		/// Returns true when the detected list differs from the stored one in count or in order, so
		/// [COM3, COM4] against [COM4, COM3] counts as a change; on the first call the stored list
		/// is null, the counts compare unequal and it returns true.
		/// </summary>
		[MemberNotNull(nameof(m_autoDetectPorts))]
		private bool UpdateAutoDetectPorts()
		{
			lock (m_lock)
			{
				IList<string> comPortNames = m_diagnosticSystemPorts.GetPortNames();
				if (!comPortNames.Any())
				{
					comPortNames = m_scHubSystemPorts.GetPortNames();
				}

				if (m_autoDetectPorts?.Count != comPortNames.Count)
				{
					m_autoDetectPorts = comPortNames;
					return true;
				}

				for (int i = 0; i < comPortNames.Count; i++)
				{
					if (m_autoDetectPorts[i] != comPortNames[i])
					{
						m_autoDetectPorts = comPortNames;
						return true;
					}
				}
				return false;
			}
		}

		public IWeakEvent<PortsEventArgs> PortsChanged => m_portsChanged;

		public bool NoPorts { get; set; }

		public IEnumerable<string> PortsRequested
		{
			get => m_portsRequested;
			// Every assignment reconfigures the ports, even when the list is unchanged; an empty
			// list first refreshes auto-detection, and NoPorts stays true only until UpdatePorts
			// returns.
			[MemberNotNull(nameof(m_portsRequested))] set
			{
				m_portsRequested = value.ToList();
				if (!m_portsRequested.Any())
				{
					NoPorts = true;
					UpdateAutoDetectPorts();
				}
				UpdatePorts();
				NoPorts = false;
			}
		}

		protected virtual void OnPortsChanged(PortsEventArgs e) => m_portsChanged.Invoke(this, e);

		private void UpdatePorts()
		{
			AssertNotDisposed(nameof(UpdatePorts));
			lock (m_lock)
			{
				if (!m_portsRequested.Any())
				{
					// Auto-detect mode: a diagnostic port or SC hub port that disappears or
					// appears changes what is opened here.
					m_isOnlinePorts = m_autoDetectPorts;
				}
				else
				{
					m_isOnlinePorts = m_portsRequested;
				}

				m_cliSystemManager.SignalNetChanging();
				m_cliSystemManager.CloseAllPorts();
				m_cliSystemManager.ConfigureNetworkPorts(m_isOnlinePorts, DEFAULT_NETWORK_RATE);
			}

			// Raised outside m_lock; GetPorts takes the lock again to read the manager's current
			// networks.
			OnPortsChanged(new PortsEventArgs(GetPorts()));
		}

		private void SystemPorts_PortsChanged(object? sender, ComPortChangedEventArgs e)
		{
			// Enumeration events and any explicit port list suppress automatic reconfiguration.
			if (e.IsEnumeration || m_portsRequested.Any())
			{
				return;
			}
			if (UpdateAutoDetectPorts())
			{
				UpdatePorts();
			}
		}

		public IEnumerable<INetwork> GetPorts()
		{
			AssertNotDisposed(nameof(GetPorts));
			lock (m_lock)
			{
				return m_cliSystemManager.GetPorts();
			}
		}

		private void AssertNotDisposed([CallerMemberName] string callerName = "")
		{
			if (m_disposed)
			{
				throw new InvalidOperationException($"PortProvider has been disposed, cannot {callerName}");
			}
		}

		/// <summary>
		/// Runs only once; repeated calls do nothing, and after that the public operations throw
		/// through AssertNotDisposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					m_scHubSystemPorts.ComPortsChanged.RemoveHandler(SystemPorts_PortsChanged);
					m_diagnosticSystemPorts.ComPortsChanged.RemoveHandler(SystemPorts_PortsChanged);
					m_cliSystemManager.CloseAllPorts();
					m_scHubSystemPorts.Dispose();
					m_diagnosticSystemPorts.Dispose();
					m_portsChanged.Dispose();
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
}
