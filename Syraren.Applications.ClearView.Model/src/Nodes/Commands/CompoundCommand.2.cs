/*
 * Groups several commands into one. CanExecute is true only when every child can execute, and
 * Execute runs the children in sequence order. Any child's CanExecuteChanged is raised again as
 * the compound's own. Disposing the compound disposes each child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public class CompoundCommand : INodeCommand
    {
        /// <summary>
        /// The sequence passed in is stored as is and enumerated again on every CanExecute, Execute
        /// and Dispose call.
        /// </summary>
        private readonly IEnumerable<INodeCommand> m_commands;
        private bool m_disposed;

        #region Constructor
        public CompoundCommand() : this(new List<INodeCommand>())
        { }
        #endregion

        #region Implementation of INodeCommand
        /// <inheritdoc />
        private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
        public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;

        /// <inheritdoc />
        public IWeakEvent<EventArgs> Executing => throw new NotImplementedException();

        private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
        public IWeakEvent<EventArgs> Executed => m_executed;

        /// <inheritdoc />
        public bool CanExecute()
        {
            if (m_disposed)
            {
                return false;
            }

            // All returns true for an empty sequence, so the parameterless constructor gives a
            // command that stays executable until disposed.
            return m_commands.All(command => command.CanExecute());
        }

        /// <inheritdoc />
        public void Dispose()
        {
            m_disposed = true;
            foreach (var command in m_commands)
            {
                command.Dispose();
            }
        }

        /// <inheritdoc />
        public void Execute()
        {
            if (m_disposed)
            {
                return;
            }

            // Children are not checked first. Each applies its own guard, and Executed is raised
            // below even if some child skipped its work.
            foreach (var command in m_commands)
            {
                command.Execute();
            }

            OnExecuted();
        }
        #endregion

        protected virtual void OnCanExecuteChanged()
        {
            m_canExecuteChanged.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnExecuted()
        {
            m_executed.Invoke(this, EventArgs.Empty);
        }


        public CompoundCommand(IEnumerable<INodeCommand> commands)
        {
            m_commands = commands;

            foreach (var command in commands)
            {
                // One subscription per child means the compound raises CanExecuteChanged whenever
                // any child's availability changes.
                command.CanExecuteChanged.AddHandler(Command_CanExecuteChanged);
            }
        }

        private void Command_CanExecuteChanged(object sender, EventArgs args)
        {
            OnCanExecuteChanged();
        }
    }
}
