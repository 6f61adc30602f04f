/*
 * Wraps one parameter field as a node command that inverts the field's masked bits. Until Dispose
 * it relays the field's WriteAccessChanged event as CanExecuteChanged, and once disposed Execute
 * does nothing.
 */
using System;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
	public class FieldToggle : INodeCommand, IDisposable
	{
		private readonly IParamField m_field;
		private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
		private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
		private bool m_disposed;

		public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;


		public IWeakEvent<EventArgs> Executed => m_executed;

		internal FieldToggle(IParamField field)
		{
			m_field = field;
			m_field.WriteAccessChanged.AddHandler(ParamField_WriteAccessChanged);
		}

		public bool CanExecute()
		{
			return !m_disposed && m_field.WriteAccess;
		}

		public void Dispose()
		{
			m_disposed = true;
			m_field.WriteAccessChanged.RemoveHandler(ParamField_WriteAccessChanged);
		}

		public void Execute()
		{
			if (m_disposed) return;

			// Inverting Value and then masking keeps only the bits under Mask. With Mask 0x4, a
			// Value of 0x4 gives 0 and a Value of 0 gives 0x4; bits outside the mask are 0 in the
			// request.
			m_field.ValueSetRequest(~m_field.Value & m_field.Mask);

			OnExecuted();
		}

		protected virtual void OnCanExecuteChanged()
		{
			m_canExecuteChanged.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnExecuted()
		{
			m_executed.Invoke(this, EventArgs.Empty);
		}

		private void ParamField_WriteAccessChanged(object sender, EventArgs args)
		{
			OnCanExecuteChanged();
		}
	}
}
