/*
 * Finds the serial ports of one family of the vendor's USB devices and reports when such ports
 * come or go. GetPortNames runs the family's WMI query against the plug-and-play devices and takes
 * the COM name out of each device name ("USB Serial Device (COM7)" gives "COM7").
 * StartDeviceWatcher first reports the ports already present as one enumeration event, then
 * watches WMI for plug-and-play devices being added or removed; after each such event it runs the
 * query again and raises ComPortsChanged with the ports that appeared (true) or went away (false),
 * if any did. Dispose stops the watcher and the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
	/// <summary>
	/// Lists and watches the COM ports of one device family.
	/// </summary>
	internal sealed class SystemPorts : IDisposable
	{
		#region Non-public fields

		/// <summary>
		/// How often WMI checks for plug-and-play devices being added or removed.
		/// </summary>
		private static readonly TimeSpan WATCH_INTERVAL = TimeSpan.FromSeconds(1);
		private readonly string m_deviceFilter;
		private readonly string m_registryQuery;
		private readonly Regex m_comRegex = new Regex(PortStringDictionary.PortStrings[PortStringKey.COM_REGEX]);
		private readonly WeakEvent<ComPortChangedEventArgs> m_comPortsChanged = new WeakEvent<ComPortChangedEventArgs>();
		private readonly object m_lock = new object();
		private HashSet<string> m_knownPorts = new HashSet<string>();
		private ManagementEventWatcher m_watcher;
		private bool m_disposed;

		#endregion

		/// <summary>
		/// Creates the port list for one device family.
		/// </summary>
		/// <param name="deviceFilter">The device filter string of the family (kept for logging).</param>
		/// <param name="registryQuery">The WMI query that selects the family's devices.</param>
		public SystemPorts(string deviceFilter, string registryQuery)
		{
			m_deviceFilter = deviceFilter;
			m_registryQuery = registryQuery;
		}

		/// <summary>
		/// Raised when ports of the family appear or go away.
		/// </summary>
		public IWeakEvent<ComPortChangedEventArgs> ComPortsChanged => m_comPortsChanged;

		/// <summary>
		/// Reports the ports present now as an enumeration event, then starts watching for changes.
		/// A second call does nothing.
		/// </summary>
		public void StartDeviceWatcher()
		{
			lock (m_lock)
			{
				if (m_watcher != null || m_disposed)
				{
					return;
				}

				IList<string> ports = GetPortNames();
				m_knownPorts = new HashSet<string>(ports);
				m_comPortsChanged.Invoke(this, new ComPortChangedEventArgs(ports.ToDictionary(p => p, p => true), true));

				m_watcher = new ManagementEventWatcher(new WqlEventQuery("__InstanceOperationEvent", WATCH_INTERVAL,
					"TargetInstance ISA 'Win32_PnPEntity'"));
				m_watcher.EventArrived += Watcher_EventArrived;
				m_watcher.Start();
			}
		}

		/// <summary>
		/// Runs the family's query and returns the COM port names found, in the order WMI gives them.
		/// </summary>
		public IList<string> GetPortNames()
		{
			List<string> names = new List<string>();
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(m_registryQuery))
			{
				foreach (ManagementBaseObject device in searcher.Get())
				{
					using (device)
					{
						Match match = m_comRegex.Match(device["Name"] as string ?? string.Empty);
						if (match.Success)
						{
							names.Add(match.Groups[1].Value);
						}
					}
				}
			}
			return names;
		}

		private void Watcher_EventArrived(object sender, EventArrivedEventArgs e)
		{
			try
			{
				Dictionary<string, bool> changes;
				lock (m_lock)
				{
					if (m_disposed)
					{
						return;
					}
					HashSet<string> present = new HashSet<string>(GetPortNames());
					changes = present.Except(m_knownPorts).ToDictionary(p => p, p => true);
					foreach (string gone in m_knownPorts.Except(present))
					{
						changes[gone] = false;
					}
					m_knownPorts = present;
				}

				if (changes.Count > 0)
				{
					m_comPortsChanged.Invoke(this, new ComPortChangedEventArgs(changes));
				}
			}
			catch (Exception ex)
			{
				TekLogger.LogError($"Port watch failed for {m_deviceFilter}", ex);
			}
		}

		/// <summary>
		/// Stops the watcher and releases the change event.
		/// </summary>
		public void Dispose()
		{
			lock (m_lock)
			{
				if (m_disposed)
				{
					return;
				}
				m_disposed = true;
				if (m_watcher != null)
				{
					m_watcher.EventArrived -= Watcher_EventArrived;
					m_watcher.Stop();
					m_watcher.Dispose();
				}
			}
			m_comPortsChanged.Dispose();
		}
	}
}
