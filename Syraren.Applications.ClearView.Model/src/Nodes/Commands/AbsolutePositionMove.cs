/*
 * Wraps a single absolute move request to a drive as a command that runs only at Admin access or
 * higher. The constructor subscribes to the node's access-level change event, so listeners of
 * CanExecuteChanged learn when availability may have changed. Execute with a target position
 * checks the gate, forwards the position to the simple-motion object, then raises Executed.
 * Disposing unsubscribes, releases both events and makes CanExecute return false from then on.
 */
using System;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    internal class AbsolutePositionMove : INodeCommand<int>
    {
		private readonly ISimpleMotion m_simpleMotion;

		private readonly INodeAccessLevel m_accessLevel;

		private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
		private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();

		private bool m_disposed;

		public AbsolutePositionMove(ISimpleMotion simpleMotion, INodeAccessLevel accessLevel)
		{
			this.m_simpleMotion = simpleMotion;
			this.m_accessLevel = accessLevel;
			this.m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
		}

		public IWeakEvent<EventArgs> CanExecuteChanged => this.m_canExecuteChanged;

		public IWeakEvent<EventArgs> Executing
		{
			get { throw new NotSupportedException(); }
		}

		public IWeakEvent<EventArgs> Executed => this.m_executed;

		/// <summary>
		/// The position plays no part in the answer; only disposal and access level decide it.
		/// </summary>
		public bool CanExecute(int distance) => this.CanExecute();

		/// <summary>
		/// Depends on the enum's ordering: any level ranked below Admin gives false, and a disposed
		/// command gives false at every level.
		/// </summary>
		public bool CanExecute() => !this.m_disposed && this.m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.FULL;

		public void Execute(int position)
		{
			if (!this.CanExecute())
			{
				// A refused call reports through the shared helper, sends nothing to the drive and
				// does not raise Executed.
				HelperFunctions.RaiseCommandFailedError("AbsolutePositionMove command cannot execute.");
				return;
			}
			m_simpleMotion.AbsolutePositionMoveRequest(position);
			// Raised only after the request call returns, so an exception from the motion object
			// leaves listeners un-notified.
			this.OnExecuted();
		}

		public void Execute()
		{
			throw new NotSupportedException();
		}

		// Eventing.

		protected virtual void OnCanExecuteChanged() => this.m_canExecuteChanged.Invoke(this, EventArgs.Empty);

		protected virtual void OnExecuted() => this.m_executed.Invoke(this, EventArgs.Empty);

		private void Node_AccessLevelChanged(object? sender, EventArgs e)
		{
			this.OnCanExecuteChanged();
		}

		// IDisposable.

		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					this.m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
					this.m_canExecuteChanged.Dispose();
					this.m_executed.Dispose();
				}
				// Set on both paths, including disposing false, so CanExecute reports false either
				// way.
				this.m_disposed = true;
			}
		}

		public void Dispose()
		{
			this.Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
