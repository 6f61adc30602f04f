/*
 * Stands in for a feature a node does not support, so callers receive a command object instead of
 * null. Whether it can run is fixed at construction; when allowed, Execute does nothing but raise
 * Executing and then Executed, and otherwise it returns silently. Nothing in this class raises
 * CanExecuteChanged, since availability never changes.
 */
using sFndCLIWrapper;
using System;
using System.Globalization;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
	/// <remarks>
	/// This is a placeholder command.  It's intended use is when a 
	/// feature is not supported by a node.  This allows the UI to
	/// display the feature without having to worry about the node's
	/// communication protocol.
	/// </remarks>
	public class EmptyCommand : INodeCommand
	{
		private readonly NodeAddress m_address;
		/// <summary>
		/// Fixed answer for CanExecute; the factory passes true only for E-stop on a power supply.
		/// </summary>
		private readonly bool m_canExecute;

		#region General

		private bool m_disposed;

		private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
		private readonly WeakEvent<EventArgs> m_executing = new WeakEvent<EventArgs>();
		private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();

		#endregion General

		#region Constructors and Destructors

		/// <param name="node">The connected node.</param>
		internal EmptyCommand(cliINode node, bool canExecute)
		{
			// Convert.ToInt32 with the invariant culture throws when the address cannot be
			// converted, so construction fails instead of yielding a placeholder.
			this.m_address = new NodeAddress(Convert.ToInt32(node.Info.Ex.Addr, CultureInfo.InvariantCulture));
			this.m_canExecute = canExecute;
		}

		#endregion Constructors and Destructors

		#region Interface

		/// <inheritdoc />
		public IWeakEvent<EventArgs> CanExecuteChanged => this.m_canExecuteChanged;
		/// <inheritdoc />
		public IWeakEvent<EventArgs> Executing => this.m_executing;
		/// <inheritdoc />
		public IWeakEvent<EventArgs> Executed => this.m_executed;

		/// <inheritdoc />
		public bool CanExecute() => this.m_canExecute;

		/// <inheritdoc />
		public void Execute()
		{
			if (!this.CanExecute())
			{
				return;
			}

			// The only command in this document that raises Executing, always before Executed.
			this.OnExecute();

			this.OnExecuted();
		}

		/// <inheritdoc />
		protected virtual void OnCanExecuteChanged() => this.m_canExecuteChanged.Invoke(this, EventArgs.Empty);

		/// <inheritdoc />
		protected virtual void OnExecute() => this.m_executing.Invoke(this, EventArgs.Empty);

		/// <inheritdoc />
		protected virtual void OnExecuted() => this.m_executed.Invoke(this, EventArgs.Empty);

		#endregion

		#region IDisposable

		/// <inheritdoc />
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					this.m_canExecuteChanged.Dispose();
					this.m_executing.Dispose();
					this.m_executed.Dispose();
				}
				// Set even when called with disposing false, where the events are left as they
				// are.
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
