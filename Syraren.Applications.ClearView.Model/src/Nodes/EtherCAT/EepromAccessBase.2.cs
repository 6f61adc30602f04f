using System;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.EtherCAT {
	using sFndCLIWrapper;

	/// <summary>
	/// Base class for reading and writing the ethercat eeprom 
	/// </summary>
	public class EepromAccessBase {
		/// <summary>
		/// Whether or not this parameter has been disposed
		/// </summary>
		protected bool m_disposed = false;

		protected readonly cliINode m_node;
		protected readonly INodeAccessLevel m_accessLevel;

		protected readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
		protected readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
		private readonly WeakEvent<EventArgs> m_executing = new WeakEvent<EventArgs>();
		private readonly IWeakEvent<EventArgs>.EventHandler m_accessLevelChangedHandler;

		/// <summary>
		/// Constructor for the Ethercat Eeprom Access class
		/// </summary>
		/// <param name="node"></param>
		/// <param name="accessLevel"></param>
		public EepromAccessBase(cliINode node, INodeAccessLevel accessLevel) {
			m_node = node;
			m_accessLevel = accessLevel;

			m_accessLevelChangedHandler = (s, e) => OnCanExecuteChanged();
			m_accessLevel.AccessLevelChanged.AddHandler(m_accessLevelChangedHandler);
		}

		/// <summary>
		/// Indicates whether or not the node has "Full" access level of the "External" AccessProtocol
		/// </summary>
		/// <returns>Indication of "Full" access level on the "External" AccessProtocol</returns>
		protected bool NodeHasFullAccess() {
			// If this command is disposed it's not ready to be shown as runnable
			if (m_disposed)
				return false;

			// Use the cached access level because it gets updated automatically, but might be Unknown
			if (m_accessLevel.Current < AccessProtocolLevel.Full)
				return false;

			return true;
		}

		/// <summary>
		/// Dispose of this parameter
		/// </summary>
		public void Dispose() {
			m_disposed = true;
			m_accessLevel.AccessLevelChanged.RemoveHandler(m_accessLevelChangedHandler);
			OnCanExecuteChanged();
		}

		/// <summary>
		/// 	Occurs when this instance is being executed
		/// </summary>
		/// <remarks>
		/// 	The instance is executing when Can Execute is true and parameter write is requested.
		/// </remarks>
		public IWeakEvent<EventArgs> Executing {
			get { return m_executing; }
		}

		/// <summary>Occurs when the flag causing this change command to be enabled or disabled changes.</summary>
		public IWeakEvent<EventArgs> CanExecuteChanged {
			get { return m_canExecuteChanged; }
		}

		/// <summary>Occurs when this instance is triggered to change and then has completed changing</summary>
		public IWeakEvent<EventArgs> Executed {
			get { return m_executed; }
		}

		/// <summary>
		/// Raises the can execute changed event
		/// </summary>
		protected virtual void OnCanExecuteChanged() {
			m_canExecuteChanged.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Handles execution completed event
		/// </summary>
		protected virtual void OnExecuted() {
			m_executed.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Handles the beginnning of an execution event
		/// </summary>
		protected virtual void OnExecuting() {
			m_executing.Invoke(this, EventArgs.Empty);
		}
	}
}
