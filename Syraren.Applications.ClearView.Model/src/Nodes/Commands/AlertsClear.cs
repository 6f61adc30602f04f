/*
 * Clears the alerts of the connected node through its status object, allowed only at Admin access
 * or higher. An access-level change is relayed as CanExecuteChanged, so bound controls re-query
 * availability. Execute checks the gate, calls the status object's clear and then raises Executed.
 * The factory in this document also hands this command out for exception clearing on power supply
 * nodes and nests it inside the exception-clearing command for drives.
 */
using sFndCLIWrapper;
using System;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
	public class AlertsClear : INodeCommand
	{
		#region General

		/// <summary>
		/// Status interface of the connected node; Execute calls its AlertsClear with no arguments
		/// and reads no result back.
		/// </summary>
		private readonly cliIStatus m_cliStatus;

		private readonly INodeAccessLevel m_accessLevel;

		private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
		private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();

		private bool m_disposed;

		#endregion General

		#region Constructors and Destructors

		/// <param name="status">Status object of the connected node.</param>
		/// <param name="accessLevel">Reference to this node's access level.</param>
		internal AlertsClear(cliIStatus status, INodeAccessLevel accessLevel)
		{
			this.m_cliStatus = status;

			this.m_accessLevel = accessLevel;
			this.m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
		}

		#endregion Constructors and Destructors

		#region Interface

		/// <inheritdoc />
		public IWeakEvent<EventArgs> CanExecuteChanged => this.m_canExecuteChanged;
		/// <inheritdoc />
		public IWeakEvent<EventArgs> Executing
		{
			get { throw new NotSupportedException(); }
		}
		/// <inheritdoc />
		public IWeakEvent<EventArgs> Executed => this.m_executed;

		/// <inheritdoc />
		public bool CanExecute() => !this.m_disposed && this.m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.FULL;

		/// <inheritdoc />
		public void Execute()
		{
			if (!this.CanExecute())
			{
				// A refused call reports the error through the shared helper and skips both the
				// clear and the Executed event.
				HelperFunctions.RaiseCommandFailedError("AlertsClear command cannot execute.");
				return;
			}

			// An exception from the status object propagates to the caller, and Executed is then
			// not raised.
			this.m_cliStatus.AlertsClear();

			this.OnExecuted();
		}

		/// <inheritdoc />
		protected virtual void OnCanExecuteChanged() => this.m_canExecuteChanged.Invoke(this, EventArgs.Empty);

		/// <inheritdoc />
		protected virtual void OnExecuted() => this.m_executed.Invoke(this, EventArgs.Empty);

		private void Node_AccessLevelChanged(object? sender, EventArgs e)
		{
			this.OnCanExecuteChanged();
		}

		#endregion

		#region IDisposable

		/// <inheritdoc />
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					// Unsubscribing first means an access-level change during or after disposal no
					// longer reaches the released events.
					this.m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
					this.m_canExecuteChanged.Dispose();
					this.m_executed.Dispose();
				}
				this.m_disposed = true;
			}
		}

		/// <inheritdoc />
		public void Dispose()
		{
			this.Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		#endregion IDisposable
	}
}
