/*
 * View model for jogging a node. It exposes velocity and acceleration parameter view models, start
 * and stop relay commands wrapping node commands, and an indicator for a running jog. m_jogPressed
 * is set by the start command's Executed event and cleared by the stop command's. The indicator is
 * on only while that flag is set and the status InMotion field is not zero. Node-command
 * CanExecuteChanged events are posted to the dispatcher captured at construction. Unit-style
 * changes reformat both parameters, and changes to velocity or its maximum re-raise
 * ShowVelocityWarning. Disposal stops a pending jog, then detaches handlers.
 */
using sFndCLIWrapper;
using System;
using System.Windows;
using System.Windows.Threading;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class JogVM : ObservableObject, IRebindToActiveNode
	{
		/// <summary>
		/// Labels passed to the factory for the two parameter view models.
		/// </summary>
		internal const string JogVelocityLabelName = "Velocity";
		internal const string JogAccelerationLabelName = "Acceleration";

		private readonly Dispatcher m_dispatcher;
		private readonly IUnitDisplayStyleSelector m_styleSelector;

		private readonly NodeCommand<int> m_jogStartCommand;
		private readonly NodeCommand m_jogStopCommand;
		private readonly IParamField m_statusInMotion;
		private bool m_jogPressed;
		private bool m_jogIndicatorState = false;
		private readonly IParameter<double> m_jogVelocity;
		private readonly INodeAccessLevel m_nodeAccessLevel;

		public JogVM() : this(ClearView.Instance.NetworkTree.ActiveNode, UnitDisplayStyleDefault.Selector, ParamVMFactory.Instance) { }

		public JogVM(INode node, IUnitDisplayStyleSelector styleSelector, IParamVMFactory factory)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			// The dispatcher of the constructing thread is captured, and CanExecuteChanged
			// notifications are posted to it. The object should therefore be built on the thread
			// that owns the bound UI.
			m_dispatcher = Dispatcher.CurrentDispatcher;

			// The raw velocity parameter is kept only for the warning check. It stays null if the
			// node lacks it, which is why every use is null-conditional.
			node.TryGetParam(ParameterKeys.PK_JOG_VELOCITY, out m_jogVelocity);
			(_, JogVelocity) = factory.TryCreate(node, ParameterKeys.PK_JOG_VELOCITY, ParamNameFormatEnum.Long, label: JogVelocityLabelName);
			(_, JogAcceleration) = factory.TryCreate(node, ParameterKeys.PK_JOG_ACCELERATION, ParamNameFormatEnum.Long, label: JogAccelerationLabelName,
				acceleration1Format: "Mcnts/s²", acceleration2Format: "RPM/s");

			m_jogStopCommand = new NodeCommand(EventCollection.Instance, node, CommandKeysEnum.JogStop);
			// Command may be null. Handlers are attached only when it exists, and Dispose removes
			// them the same way.
			m_jogStopCommand.Command?.Executed.AddHandler(JogStopCommand_Executed);
			m_jogStopCommand.Command?.CanExecuteChanged.AddHandler(JogStopCommand_CanExecuteChanged);
			m_jogStartCommand = new NodeCommand<int>(EventCollection.Instance, node, CommandKeysEnum.JogMove);
			m_jogStartCommand.Command?.Executed.AddHandler(JogStartCommand_Executed);
			m_jogStartCommand.Command?.CanExecuteChanged.AddHandler(JogStartCommand_CanExecuteChanged);

			m_nodeAccessLevel = node.NodeAccessLevel;
			m_nodeAccessLevel.AccessLevelChanged.AddHandler(AccessLevelChanged);

			// Stop command
			JogStop = new RelayCommand(() =>
			{
				m_jogStopCommand.Execute(this);
				// Execute is followed by a blocking wait bounded by 10000, so the calling thread
				// waits for the node command.
				m_jogStopCommand.WaitForExecution(10000);
			},
				() => m_jogStopCommand.CanExecute(this));
			// Starting direction
			JogStart = new RelayCommand<int>(arg =>
			{
				m_jogStartCommand.Execute(arg);
				// Same blocking pattern as the stop command, with the jog argument passed through
				// as an int.
				m_jogStartCommand.WaitForExecution(10000);
			},
				arg => m_jogStartCommand.CanExecute(arg));

			// m_jogPressed records if a jog start command has been issued and the stop command has not been
			m_jogPressed = false;

			// m_jogVelocity will noticed adjustments to the jog vel limit
			m_jogVelocity?.ValueChanged.AddHandler(JogVelocity_ValueChanged);
			// The warning depends on both the value and the maximum, so both events share one
			// handler.
			m_jogVelocity?.MaxValueChanged.AddHandler(JogVelocity_ValueChanged);

			m_styleSelector = styleSelector;
			m_styleSelector.StyleChanged.AddHandler(StyleSelector_StyleChanged);

			// Must run after JogVelocity and JogAcceleration are created, because it sets their
			// format strings.
			StyleSetup();

			// InMotion is optional. When it exists, the indicator is computed now and recomputed
			// on each change.
			if (node.TryGetField(ParameterKeys.PK_STATUS, "InMotion", out m_statusInMotion))
			{
				m_statusInMotion.ValueChanged.AddHandler(StatusInMotion_ValueChanged);
				UpdateJogIndicator();
			}
		}

		private void StatusInMotion_ValueChanged(object sender, EventArgs e)
		{
			UpdateJogIndicator();
		}

		private void StyleSelector_StyleChanged(object sender, EventArgs e)
		{
			StyleSetup();
		}

		private void JogStopCommand_Executed(object sender, EventArgs args)
		{
			// Mark that the jog has stopped
			m_jogPressed = false;
			UpdateJogIndicator();
		}

		private void JogStartCommand_Executed(object sender, EventArgs args)
		{
			// Mark that the jog has started
			m_jogPressed = true;
			UpdateJogIndicator();
		}

		private void JogStopCommand_CanExecuteChanged(object sender, EventArgs eventArgs)
		{
			// BeginInvoke queues the notification rather than raising it inline, so the relay
			// command reports CanExecuteChanged on the dispatcher thread whatever thread the node
			// command used.
			m_dispatcher.BeginInvoke(JogStop.NotifyCanExecuteChanged);
		}

		private void JogStartCommand_CanExecuteChanged(object sender, EventArgs eventArgs)
		{
			m_dispatcher.BeginInvoke(JogStart.NotifyCanExecuteChanged);
		}

		private void UpdateJogIndicator()
		{
			// With the jog pressed and InMotion 0 the result is false. If the field is absent,
			// null != 0 is true, so the indicator simply follows m_jogPressed.
			JogIndicatorState = m_jogPressed && m_statusInMotion?.Value != 0;
		}

		private void JogVelocity_ValueChanged(object sender, EventArgs eventArgs)
		{
			OnPropertyChanged(nameof(ShowVelocityWarning));
		}
		public IParameterVM JogVelocity { get; }
		private void AccessLevelChanged(object s, EventArgs e)
		{
			OnPropertyChanged("HasFullAccess");
		}

		public bool HasFullAccess => m_nodeAccessLevel.Current >= EnumAccessLevel.AdjustmentAccess;
		/// <summary>
		/// True when the value is within 1 of the maximum, e.g. maximum 100: 99 gives true, 98.9
		/// gives false. It is false when the parameter is absent.
		/// </summary>
		public bool ShowVelocityWarning => m_jogVelocity != null && m_jogVelocity.Value >= (m_jogVelocity.MaxValue - 1);

		public IParameterVM JogAcceleration { get; }

		public IRelayCommand JogStop { get; }

		public IRelayCommand<int> JogStart { get; }

		public bool JogIndicatorState
		{
			get => m_jogIndicatorState;
			// Only UpdateJogIndicator assigns this. Bindings see it through SetProperty's
			// notification.
			private set => SetProperty(ref m_jogIndicatorState, value);
		}

		private void StyleSetup()
		{
			StyleEnum style = m_styleSelector.CurrentStyle;

			// Decimal-place formats come from tables keyed by the current display style.
			JogAcceleration.FormatString = UnitFormatting.AccelerationDecimalPlaces[style];
			JogVelocity.FormatString = UnitFormatting.VelocityDecimalPlaces[style];
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				base.Dispose(disposing);
				if (disposing)
				{
					// A pending jog is stopped through the relay command, which waits on the node
					// command. This has to happen before JogStop and m_jogStopCommand are
					// disposed.
					if (m_jogPressed)
					{
						JogStop.Execute(null);
					}

					m_jogStopCommand.Command?.Executed.RemoveHandler(JogStopCommand_Executed);
					m_jogStopCommand.Command?.CanExecuteChanged.RemoveHandler(JogStopCommand_CanExecuteChanged);

					JogStop.Dispose();
					m_jogStopCommand.Dispose();
					m_jogStartCommand.Command?.Executed.RemoveHandler(JogStartCommand_Executed);
					m_jogStartCommand.Command?.CanExecuteChanged.RemoveHandler(JogStartCommand_CanExecuteChanged);

					// The start wrapper is disposed only after its handlers on the node command
					// are removed.
					JogStart.Dispose();
					m_jogStartCommand.Dispose();
					m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(AccessLevelChanged);
					m_jogVelocity?.ValueChanged.RemoveHandler(JogVelocity_ValueChanged);
					m_jogVelocity?.MaxValueChanged.RemoveHandler(JogVelocity_ValueChanged);

					JogVelocity.Dispose();
					JogAcceleration.Dispose();
					m_styleSelector.StyleChanged.RemoveHandler(StyleSelector_StyleChanged);

					// Null when the node had no InMotion field, in which case there is nothing to
					// detach.
					m_statusInMotion?.ValueChanged.RemoveHandler(StatusInMotion_ValueChanged);
				}
			}
		}
	}
}
