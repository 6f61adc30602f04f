/*
 * Requests a hard stop of a node's simple motion. The command is available only while it is not
 * disposed and the access level is Factory or above. It listens to AccessLevelChanged from
 * construction until Dispose, so listeners learn of access changes through CanExecuteChanged.
 */
using System;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
	public class JogStop : INodeCommand
	{
		private readonly WeakEvent<EventArgs> m_canExecuteChanged = new WeakEvent<EventArgs>();
		private readonly INodeAccessLevel m_accessLevel = null;
		private readonly ISimpleMotion m_simpleMotion;
		private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
		private bool m_disposed;

		internal JogStop(INodeAccessLevel accessLevel, ISimpleMotion simpleMotion)
		{
			m_accessLevel = accessLevel;
			m_simpleMotion = simpleMotion;
			m_accessLevel.AccessLevelChanged.AddHandler(NodeAccessLevel_AccessLevelChanged);
		}

		public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;


		public IWeakEvent<EventArgs> Executed => m_executed;

		public bool CanExecute()
		{
			return !m_disposed
			       && (m_accessLevel.Current >= AccessLevelEnum.Factory);
		}

		public void Dispose()
		{
			m_disposed = true;
			m_accessLevel.AccessLevelChanged.RemoveHandler(NodeAccessLevel_AccessLevelChanged);
		}

		public void Execute()
		{
			// Only the disposed flag is checked here; the access level is checked only in
			// CanExecute.
			if (m_disposed) return;

			// This command always passes the Hard stop type and never uses another.
			m_simpleMotion.StopRequest(NodeStopTypeEnum.Hard);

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

		private void NodeAccessLevel_AccessLevelChanged(object sender, EventArgs args)
		{
			OnCanExecuteChanged();
		}
	}
}
