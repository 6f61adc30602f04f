/*
 * Runs a list of commands as one, available only while every member is. The constructor subscribes
 * to each member's CanExecuteChanged and relays any change as its own, so a view watches a single
 * availability signal. Execute runs the members in list order and raises Executed once at the end.
 * Dispose unsubscribes from, disposes and removes every member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
	public class CompoundCommand : INodeCommand
	{
		/// <summary>Accessor for a list of <see cref="INodeCommand"/>s.</summary>
		private readonly IList<INodeCommand> m_commands;

		private bool m_disposed;

		#region Constructors and Destructors

		/// <summary>
		/// Starts empty; All over no members is true, so CanExecute returns true and Execute only
		/// raises Executed.
		/// </summary>
		public CompoundCommand() : this(new List<INodeCommand>())
		{
		}

		#endregion Constructors and Destructors

		private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
		private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();

		#region Constructors and Destructors

		/// <param name="commands">The list of <see cref="INodeCommand"/>s.</param>
		public CompoundCommand(IList<INodeCommand> commands)
		{
			// The caller's list is held by reference; members added to it later run and count
			// toward CanExecute, but their availability changes are not relayed because
			// subscription happens only here.
			this.m_commands = commands;
			foreach (INodeCommand command in commands)
			{
				command.CanExecuteChanged.AddHandler(Command_CanExecuteChanged);
			}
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
		public bool CanExecute() => this.m_disposed == false ? this.m_commands.All(command => command.CanExecute()) : false;
		/// <inheritdoc />
		public void Execute()
		{
			if (!this.CanExecute())
			{
				// A refusal here is silent: no error is reported, unlike the single commands in
				// this document.
				return;
			}

			foreach (INodeCommand command in this.m_commands)
			{
				// Members run without a further check; an exception from one skips the remaining
				// members and the Executed event.
				command.Execute();
			}

			this.OnExecuted();
		}

		/// <inheritdoc />
		protected virtual void OnCanExecuteChanged() => this.m_canExecuteChanged.Invoke(this, EventArgs.Empty);

		/// <inheritdoc />
		protected virtual void OnExecuted() => this.m_executed.Invoke(this, EventArgs.Empty);

		private void Command_CanExecuteChanged(object? sender, EventArgs args)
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
					foreach (INodeCommand command in this.m_commands)
					{
						command.CanExecuteChanged.RemoveHandler(Command_CanExecuteChanged);
						// The compound owns its members: each is disposed, and clearing afterwards
						// empties the list object the caller passed in.
						command.Dispose();
					}
					this.m_commands.Clear();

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
