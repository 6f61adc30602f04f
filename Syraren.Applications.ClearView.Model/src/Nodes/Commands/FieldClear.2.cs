/*
 * Clears one parameter field by requesting the value zero, as a command whose availability follows
 * the field's write access. The field's WriteAccessChanged is relayed as CanExecuteChanged until
 * disposal detaches it.
 */
using System;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
	public class FieldClear : INodeCommand
	{
		private readonly IParamField m_field;
		private bool m_disposed;

		internal FieldClear(IParamField field)
		{
			m_field = field;

			m_field.WriteAccessChanged.AddHandler(ParamField_WriteAccessChanged);
		}

		#region INodeCommand implementation

		/// <inheritdoc />
		private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
		public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;

		/// <inheritdoc />

		private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
		public IWeakEvent<EventArgs> Executed => m_executed;

		/// <inheritdoc />
		public bool CanExecute()
		{
			// Write access and disposal together make up the availability check.
			return !m_disposed && m_field.WriteAccess;
		}

		/// <inheritdoc />
		public void Dispose()
		{
			m_disposed = true;
			m_field.WriteAccessChanged.RemoveHandler(ParamField_WriteAccessChanged);
		}

		/// <inheritdoc />
		public void Execute()
		{
			// Only disposal stops the request here; write access is consulted by CanExecute alone.
			if (m_disposed)
			{
				return;
			}

			// Zero is the value written for every field this command wraps.
			m_field.ValueSetRequest(0);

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

		/// <summary>
		/// Forwards each write access change so bound controls query CanExecute again.
		/// </summary>
		private void ParamField_WriteAccessChanged(object sender, EventArgs args)
		{
			OnCanExecuteChanged();
		}
	}
}
