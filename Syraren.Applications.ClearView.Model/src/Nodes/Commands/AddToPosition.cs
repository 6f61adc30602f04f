/*
 * Adds a relative distance to a drive's current position through the simple-motion object, allowed
 * only at Admin access or higher. The constructor ties the node's access-level change event to
 * this command's CanExecuteChanged, so a bound control can refresh its state. Execute with a
 * distance checks the gate, forwards the distance, then raises Executed. Dispose removes the
 * subscription and releases the events, after which every CanExecute call returns false.
 */
using sFndCLIWrapper;
using System;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    internal class AddToPosition : INodeCommand<double>
    {
		#region General

		/// <summary>
		/// Motion object supplied by the factory; every accepted distance is passed to it
		/// unchanged, so zero or negative values go through as given.
		/// </summary>
		private readonly ISimpleMotion m_simpleMotion;

		private readonly INodeAccessLevel m_accessLevel;

		private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
		private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();

		private bool m_disposed;

		#endregion General

		#region Constructors and Destructors

		/// <param name="accessLevel">Reference to this node's access level.</param>
		/// <param name="simpleMotion">Simple motion object associated with this node.</param>
		public AddToPosition(ISimpleMotion simpleMotion,
			INodeAccessLevel accessLevel)
		{
			m_simpleMotion = simpleMotion;
			this.m_accessLevel = accessLevel;
			m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);			
		}

		#endregion Constructors and Destructors

		#region Interface

		/// <inheritdoc />
		public IWeakEvent<EventArgs> CanExecuteChanged => this.m_canExecuteChanged;
		/// <inheritdoc />
		public IWeakEvent<EventArgs> Executing
		{
			// Reading this property always throws, so listeners must rely on Executed instead.
			get { throw new NotSupportedException(); }
		}
		/// <inheritdoc />
		public IWeakEvent<EventArgs> Executed => this.m_executed;

		/// <inheritdoc />
		public bool CanExecute(double distance) => this.CanExecute();

		/// <inheritdoc />
		public bool CanExecute() => !this.m_disposed && this.m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.FULL;

		/// <inheritdoc />
		public void Execute(double distance)
		{
			if (!this.CanExecute())
			{
				// On refusal the drive is not touched and no Executed event follows.
				HelperFunctions.RaiseCommandFailedError("AddToPosition command cannot execute.");
				return;
			}
			m_simpleMotion.AddToPosition(distance);
			this.OnExecuted();
		}

		/// <inheritdoc />
		public void Execute()
		{
			// Always throws because a move needs a distance; callers must use the overload taking
			// a double.
			throw new NotSupportedException();
		}

		// Eventing.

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
					// Removing the handler stops later access-level changes from raising
					// CanExecuteChanged on this disposed command.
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
