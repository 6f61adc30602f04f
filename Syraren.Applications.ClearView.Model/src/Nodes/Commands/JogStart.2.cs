/*
 * Starts a velocity-mode jog on a node and tells listeners when the jog may run. CanExecute
 * requires the node to be ready, not homing, and at Factory access or above. Execute swaps the
 * acceleration limit for the jog acceleration, requests a velocity move scaled by a multiplier,
 * then restores the saved limit. One method adds and removes the subscriptions to the access level
 * and four parameters; it is called by the CanExecuteChanged wrapper and by Dispose.
 */
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
	public class JogStart : INodeCommand<int>
	{
		/// <summary>
		/// Used by the parameterless Execute, so that call jogs at the configured jog velocity with
		/// no scaling.
		/// </summary>
		private const int JOG_MULTIPLIER_DEFAULT = 1;

		private readonly WeakEventWrapper<EventArgs> m_canExecuteChanged;
		private readonly IParameter<double> m_accelerationLimit;
		private readonly INodeAccessLevel m_accessLevel = null;
		private readonly IParamField m_ready;
		private readonly IParamField m_homingActive;
		private readonly IParamField m_moveBufAvailable;
		private readonly IParameter<double> m_jogAcceleration;
		private readonly IParameter<double> m_jogVelocity;
		private readonly IParameter<double> m_velocityCmd;
		private readonly ISimpleMotion m_simpleMotion;
		private readonly WeakEvent<EventArgs> m_executed = new WeakEvent<EventArgs>();
		private readonly IParameter<uint> m_simOpMode;
		private bool m_disposed;

		internal JogStart
			(
			INodeAccessLevel accessLevel,
			ISimpleMotion simpleMotion,
			IParamField ready,
			IParamField homingActive,
			IParamField moveBufAvailable,
			IParameter<double> accelerationLimit,
			IParameter<double> jogAcceleration,
			IParameter<double> jogVelocity,
			IParameter<double> velocityCmd,
			IParameter<uint> simOpMode
			)
		{
			m_accessLevel = accessLevel;
			m_simpleMotion = simpleMotion;
			m_ready = ready;
			m_homingActive = homingActive;
			m_moveBufAvailable = moveBufAvailable;
			m_accelerationLimit = accelerationLimit;
			m_jogAcceleration = jogAcceleration;
			m_jogVelocity = jogVelocity;
			m_simOpMode = simOpMode;
			m_velocityCmd = velocityCmd;

			m_canExecuteChanged = new WeakEventWrapper<EventArgs>(CanExecuteChangedHandlers_Changed);
		}

		public IWeakEvent<EventArgs> CanExecuteChanged => m_canExecuteChanged;

		/// <summary>
		/// With true it subscribes to the access level and four parameters, so that changes in any
		/// of them raise CanExecuteChanged. With false it removes the same handlers. The
		/// constructor passes this method to the wrapper, and Dispose calls it with false.
		/// </summary>
		private void CanExecuteChangedHandlers_Changed(bool hasHandlers)
		{
			if (hasHandlers)
			{
				m_accessLevel.AccessLevelChanged.AddHandler(Invoke_OnCanExecuteChanged);
				m_ready.ValueChanged.AddHandler(Invoke_OnCanExecuteChanged);
				m_homingActive.ValueChanged.AddHandler(Invoke_OnCanExecuteChanged);
				m_moveBufAvailable.ValueChanged.AddHandler(Invoke_OnCanExecuteChanged);
				m_velocityCmd.ValueChanged.AddHandler(Invoke_OnCanExecuteChanged);
			}
			else
			{
				m_accessLevel.AccessLevelChanged.RemoveHandler(Invoke_OnCanExecuteChanged);
				m_ready.ValueChanged.RemoveHandler(Invoke_OnCanExecuteChanged);
				m_homingActive.ValueChanged.RemoveHandler(Invoke_OnCanExecuteChanged);
				m_moveBufAvailable.ValueChanged.RemoveHandler(Invoke_OnCanExecuteChanged);
				m_velocityCmd.ValueChanged.RemoveHandler(Invoke_OnCanExecuteChanged);
			}
		}


		public IWeakEvent<EventArgs> Executed => m_executed;

		public bool CanExecute()
		{
			return !m_disposed
			       && m_ready.Value != (uint)0
			       && m_homingActive.Value != (uint)1
			       && (m_accessLevel.Current >= AccessLevelEnum.Factory);
		}

		/// <summary>
		/// The multiplier does not affect the answer; the same checks apply at every scale.
		/// </summary>
		public bool CanExecute(int jogMultiplier)
		{
			return CanExecute();
		}

		public void Dispose()
		{
			m_disposed = true;

			// No more movement clients
			CanExecuteChangedHandlers_Changed(false);
		}

		public void Execute()
		{
			Execute(JOG_MULTIPLIER_DEFAULT);
		}

		public void Execute(int jogMultiplier)
		{
			// Returns without any request when the checks fail, so a disposed or unready node gets
			// no move request.
			if (!CanExecute()) return;

			// Ensure we're in sim mode 0, if we have that field
			m_simOpMode?.ValueSetRequest((uint)0);

			// Work quickly, so we don't have to futz with event subscriptions and such
			var savedAccelLimit = m_accelerationLimit.Value;
			m_accelerationLimit.ValueSetRequest(m_jogAcceleration.Value);

			// The multiplier scales the jog and can reverse it: a jog velocity of 50 with a
			// multiplier of -2 requests -100.
			m_simpleMotion.VelocityMoveRequest(
				m_jogVelocity.Value * jogMultiplier);

			// The saved limit is restored right after the move request, so later moves use it
			// again.
			m_accelerationLimit.ValueSetRequest(savedAccelLimit);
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

		private void Invoke_OnCanExecuteChanged(object sender, EventArgs args)
		{
			OnCanExecuteChanged();
		}
	}
}
