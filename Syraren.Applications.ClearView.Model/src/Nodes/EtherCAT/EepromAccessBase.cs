/*
 * Shared base for EEPROM commands. It holds the node and its access level and raises the
 * Executing, Executed and CanExecuteChanged events. The constructor subscribes to access-level
 * changes so that command availability is announced again whenever the level changes, and Dispose
 * removes that handler.
 */
using System;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.EtherCAT
{
	public class EepromAccessBase : IDisposable
	{
		protected bool m_disposed;
		protected readonly sFndCLIWrapper.cliINode m_node;
		protected readonly INodeAccessLevel m_accessLevel;

		protected readonly WeakEvent<EventArgs> m_canExecuteChanged = new();
		protected readonly WeakEvent<EventArgs> m_executed = new();
		private readonly WeakEvent<EventArgs> m_executing = new();

		public EepromAccessBase(sFndCLIWrapper.cliINode node, INodeAccessLevel accessLevel)
		{
			m_node = node;
			m_accessLevel = accessLevel;
			m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
		}

		protected bool NodeHasFullAccess()
		{
			// Requires full access or any level above it; after Dispose it always returns false.
			return !m_disposed && m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.FULL;
		}

		public IWeakEvent<EventArgs> Executing => m_executing;

		public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;

		public IWeakEvent<EventArgs> Executed => m_executed;

		protected virtual void OnCanExecuteChanged()
		{
			m_canExecuteChanged.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnExecuted()
		{
			m_executed.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnExecuting()
		{
			m_executing.Invoke(this, EventArgs.Empty);
		}

		private void Node_AccessLevelChanged(object sender, EventArgs e)
		{
			OnCanExecuteChanged();
		}

		/// <summary>
		/// The handler is removed and the events disposed only on the disposing path, but
		/// m_disposed is set in either case, so later calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);

					m_canExecuteChanged.Dispose();
					m_executed.Dispose();
					m_executing.Dispose();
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
