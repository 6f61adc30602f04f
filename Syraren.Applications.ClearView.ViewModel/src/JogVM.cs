/*
 * Presents a motor's jog velocity and acceleration parameters as view models, runs the node's
 * start and stop jog commands, and derives from node state a jog indicator and a velocity-limit
 * warning. The constructor looks up the node's parameters, commands and status field, subscribes
 * to their change events, and wraps the node commands in relay commands that block until each run
 * finishes. Node command events set a pressed flag and recompute the indicator. Changes to
 * velocity, speed limit, step factor or display style re-raise the warning properties. Dispose
 * stops a pending jog first and then detaches every handler it added.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Utilities.MvvmToolKit;
using CommandKey = Syraren.Applications.ClearView.Model.Nodes.Commands.CommandKey;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class JogVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Uses the active node of the shared network tree; if there is none, the delegated
        /// constructor throws ArgumentNullException.
        /// </summary>
        public JogVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode!, UnitDisplayStyleDefault.Selector,
                   ParamVMFactory.Instance)
        { }


        internal const string JOG_VEL_LABEL_NAME = "Velocity";
        internal const string JOG_ACCEL_LABEL_NAME = "Acceleration";
        private readonly Syraren.Applications.ClearView.Model.Nodes.AccessLevel.INodeAccessLevel m_accessLevel;

        /// <summary>
        /// Parameters the node lacks leave their fields null, and every later use of them checks
        /// for null. Order matters: StyleSetup writes the format strings of both parameter view
        /// models, so it runs only after they exist.
        /// </summary>
        public JogVM(INode node,
                     IUnitDisplayStyleSelector styleSelector,
                     IParamVMFactory factory)
        {
            if (node is null)
                throw new ArgumentNullException(nameof(node));

            m_dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            node.TryGetParam<double>(ParameterKeys.JogVelocityLimit, out m_jogVelocity);
            (_, JogVelocity) = factory.TryCreate(node,
                                                 ParameterKeys.JogVelocityLimit,
                                                 ParamNameFormat.DisplayLong,
                                                 null,
                                                 JOG_VEL_LABEL_NAME);

            (_, JogAcceleration) = factory.TryCreate(node,
                                                     ParameterKeys.JogAccelLimit,
                                                     ParamNameFormat.DisplayLong,
                                                     null,
                                                     JOG_ACCEL_LABEL_NAME,
                                                     "Mcnts/s²",
                                                     "RPM/s");

            // The speed limit and step factor feed only the warning text, so their changes go to
            // the same handler that re-raises the warning properties.
            node.TryGetParam<double>(ParameterKeys.SpeedLimit, out m_speedLimit);
            node.TryGetParam<int>(ParameterKeys.StepResActive, out m_stepResActive);
            (_, m_speedLimitVm) = factory.TryCreate(node,
                                         ParameterKeys.SpeedLimit,
                                         ParamNameFormat.DisplayLong);

            if (!(m_speedLimit is null)) m_speedLimit.ValueChanged.AddHandler(JogVelocity_ValueChanged);
            if (!(m_stepResActive is null)) m_stepResActive.ValueChanged.AddHandler(JogVelocity_ValueChanged);
            
            // Handlers are attached only when the node supplies the underlying command; Dispose
            // checks the same condition before detaching them.
            m_jogStopCommand = new NodeCommand(node, CommandKey.JogStop);
            if (!(m_jogStopCommand.Command is null)) m_jogStopCommand.Command.Executed.AddHandler(JogStopCommand_Executed);
            if (!(m_jogStopCommand.Command is null)) m_jogStopCommand.Command.CanExecuteChanged.AddHandler(JogStopCommand_CanExecuteChanged);

            m_jogStartCommand = new NodeCommand<int>(node, CommandKey.JogStart);
            if (!(m_jogStartCommand.Command is null)) m_jogStartCommand.Command.Executed.AddHandler(JogStartCommand_Executed);
            if (!(m_jogStartCommand.Command is null)) m_jogStartCommand.Command.CanExecuteChanged.AddHandler(JogStartCommand_CanExecuteChanged);

            m_accessLevel = node.NodeAccessLevel;
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);

            // The stop action sends the command and then waits on it with a limit of 10000, so the
            // relay command does not return while the stop is still being executed.
            JogStop = new RelayCommandWrapper(() =>
                                              {
                                                  m_jogStopCommand.Execute(this);
                                                  m_jogStopCommand.WaitForExecution(10000);
                                              },
                                              () => m_jogStopCommand.CanExecute(this));

            // The start argument is passed unchanged to both the jog command and its can-execute
            // check.
            JogStart = new RelayCommandWrapper<int>(
                (arg) =>
                {
                    m_jogStartCommand.Execute(arg);
                    m_jogStartCommand.WaitForExecution(10000);
                },
                (arg) => m_jogStartCommand.CanExecute(arg));

            // Starts false, so the indicator reads off until a start command reports execution.
            m_jogPressed = false;

            if (!(m_jogVelocity is null)) m_jogVelocity.ValueChanged.AddHandler(JogVelocity_ValueChanged);
            if (!(m_jogVelocity is null)) m_jogVelocity.MaxValueChanged.AddHandler(JogVelocity_ValueChanged);
            m_styleSelector = styleSelector;
            m_styleSelector.StyleChanged.AddHandler(StyleSelector_StyleChanged);

            StyleSetup();

            // Without the InMotion field, the indicator depends on the pressed flag alone. When
            // the field exists, its current value is applied at once.
            if (node.TryGetField(ParameterKeys.Status1Rt, "InMotion", out m_statusInMotion))
            {
                m_statusInMotion.ValueChanged.AddHandler(StatusInMotion_ValueChanged);
                UpdateJogIndicator();
            }
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllMotors;

        private void StatusInMotion_ValueChanged(object sender, EventArgs e)
        {
            UpdateJogIndicator();
        }

        private void StyleSelector_StyleChanged(object sender, EventArgs e)
        {
            StyleSetup();
            OnPropertyChanged(nameof(ShowVelocityWarning));
            OnPropertyChanged(nameof(VelocityWarningText));
        }

        /// <summary>
        /// Clears the flag so later indicator updates read off and Dispose does not send another
        /// stop.
        /// </summary>
        private void JogStopCommand_Executed(object sender, EventArgs args)
        {
            m_jogPressed = false;
            UpdateJogIndicator();
        }

        private void JogStartCommand_Executed(object sender, EventArgs args)
        {
            m_jogPressed = true;
            UpdateJogIndicator();
        }

        /// <summary>
        /// BeginInvoke queues the notification on the dispatcher captured in the constructor. Bound
        /// buttons then refresh their enabled state on that thread, and the node's event handler
        /// does not wait for it.
        /// </summary>
        private void JogStopCommand_CanExecuteChanged(object sender, EventArgs eventArgs)
        {
            m_dispatcher.BeginInvoke(JogStop.NotifyCanExecuteChanged);
        }

        private void JogStartCommand_CanExecuteChanged(object sender, EventArgs eventArgs)
        {
            m_dispatcher.BeginInvoke(JogStart.NotifyCanExecuteChanged);
        }

        /// <summary>
        /// On only while a jog has been started and the InMotion field, if present, is nonzero; for
        /// example, pressed with InMotion 0 gives off.
        /// </summary>
        private void UpdateJogIndicator()
        {
            bool jogState = m_jogPressed && (m_statusInMotion is null || m_statusInMotion.Value != 0);
            JogIndicatorState = jogState;
        }

        private void JogVelocity_ValueChanged(Object sender, EventArgs eventArgs)
        {
            OnPropertyChanged(nameof(ShowVelocityWarning));
            OnPropertyChanged(nameof(VelocityWarningText));
        }

        public IParameterVM JogVelocity { get; }

        private void Node_AccessLevelChanged(object s, EventArgs e) => OnPropertyChanged(nameof(HasFullAccess));
        /// <summary>
        /// True for Service access or any higher level.
        /// </summary>
        public bool HasFullAccess => (m_accessLevel.Current >= cliNodeAccessLevel.FULL);

        public bool ShowVelocityWarning
        {
            get
            {
                // Warns within 1.0 of the maximum: with MaxValue 3000, a velocity of 2999 or more
                // shows the warning. A missing parameter never does.
                return m_jogVelocity is null ? false : m_jogVelocity.Value >= (m_jogVelocity.MaxValue - 1.0);
            }
        }
        public string VelocityWarningText
        {
            get
            {
                if ((m_stepResActive is null) || (m_speedLimit is null) || (m_jogVelocity is null))
                {
                    return string.Empty;
                }

                // Example: a step factor of 6000 gives about 10000. A speed limit of 95000 then
                // gives (95000-10000)/10000 = 8.5, rounded away from zero to 9; times 10000 and
                // floored, that is 90000.
                double stepsPerSecResActive = 1.6666666666666667 * m_stepResActive.Value;
                double speedLimitMin = Math.Floor(((Math.Round((m_speedLimit.Value - stepsPerSecResActive) / stepsPerSecResActive,
                    0, MidpointRounding.AwayFromZero)) *stepsPerSecResActive));
                // When the floored jog maximum equals that rounded value, the maximum comes from
                // the speed limit, so the text names the gap below it. Otherwise it names the
                // motor maximum.
                if ( speedLimitMin == Math.Floor(m_jogVelocity.MaxValue)
                )
                {
                    // In RPM the gap is shown as 100. Otherwise the step value divided by 1000 is
                    // printed with up to three decimals, so 10000 prints as 10.
                    string lowerValue = m_speedLimitVm.Units == "RPM" ? "100" : String.Format("{0:0.###}", (stepsPerSecResActive / 1000.0));
                    return "Jog Velocity must be less than or equal to " + lowerValue + " " + m_speedLimitVm.Units + " below the Speed Limit of "
                        + m_speedLimitVm.Value + " " + m_speedLimitVm.Units + ".";
                }
                else
                {
                    return "Jog Velocity must be less than or equal to the Max Motor Speed of " + JogVelocity.MaxValue + " " + JogVelocity.Units + ".";
                }
            }
        }

        public IParameterVM JogAcceleration { get; }

        public IRelayCommand JogStop { get; }

        public IRelayCommand<int> JogStart { get; }

        public bool JogIndicatorState
        {
            get => m_jogIndicatorState;
            private set => SetProperty(ref m_jogIndicatorState, value);
        }

        /// <summary>
        /// Picks the decimal-place formats for the current unit style from lookup tables keyed by
        /// that style.
        /// </summary>
        private void StyleSetup()
        {
            UnitStyle style = m_styleSelector.CurrentStyle;
            JogAcceleration.FormatString = UnitFormatting.AccelerationDecimalPlaces[style];
            JogVelocity.FormatString = UnitFormatting.VelocityDecimalPlaces[style];
        }
        
        #region IDisposable Support

        private bool m_disposed = false;

        /// <summary>
        /// The m_disposed guard makes repeated calls do nothing. The stop is issued before the
        /// commands are unhooked and disposed, because it runs through them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Jog button might be in the middle of a move.  If so, stop it
                    // before disconnecting.
                    if (m_jogPressed) JogStop.Execute(null);

                    // Handlers are removed before each command is disposed, mirroring the null
                    // checks used when they were added.
                    if (!(m_jogStopCommand.Command is null))
                    {
                        m_jogStopCommand.Command.Executed.RemoveHandler(JogStopCommand_Executed);
                        m_jogStopCommand.Command.CanExecuteChanged.RemoveHandler(JogStopCommand_CanExecuteChanged);
                    }
                    m_jogStopCommand.Dispose();
                    if (!(m_jogStartCommand.Command is null))
                    {
                        m_jogStartCommand.Command.Executed.RemoveHandler(JogStartCommand_Executed);
                        m_jogStartCommand.Command.CanExecuteChanged.RemoveHandler(JogStartCommand_CanExecuteChanged);
                    }
                    m_jogStartCommand.Dispose();

                    m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);

                    if (!(m_jogVelocity is null)) m_jogVelocity.ValueChanged.RemoveHandler(JogVelocity_ValueChanged);
                    if (!(m_jogVelocity is null)) m_jogVelocity.MaxValueChanged.RemoveHandler(JogVelocity_ValueChanged);

                    JogVelocity.Dispose();
                    JogAcceleration.Dispose();

                    if (!(m_speedLimit is null)) m_speedLimit.ValueChanged.RemoveHandler(JogVelocity_ValueChanged);
                    if (!(m_stepResActive is null)) m_stepResActive.ValueChanged.RemoveHandler(JogVelocity_ValueChanged);

                    m_styleSelector.StyleChanged.RemoveHandler(StyleSelector_StyleChanged);
                    if (!(m_statusInMotion is null)) m_statusInMotion.ValueChanged.RemoveHandler(StatusInMotion_ValueChanged);

                    // The speed-limit view model may be absent, so it is disposed conditionally.
                    m_speedLimitVm?.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion


        /// <summary>
        /// Captured from the constructing thread; command-state notifications are posted here.
        /// </summary>
        private readonly Dispatcher m_dispatcher;
        private readonly Syraren.Applications.ClearView.ViewModel.Units.IUnitDisplayStyleSelector m_styleSelector;

        private readonly NodeCommand<int> m_jogStartCommand;
        private readonly NodeCommand m_jogStopCommand;

        private readonly Syraren.Applications.ClearView.Model.Parameters.IParamField? m_statusInMotion;

        /// <summary>
        /// Set when the start command executes and cleared when the stop command executes; it
        /// decides whether Dispose sends a stop.
        /// </summary>
        private bool m_jogPressed;
        private bool m_jogIndicatorState;

        /// <summary>
        /// Raw parameters used to compute the warning; each is null when the node does not provide
        /// it.
        /// </summary>
        private readonly Syraren.Applications.ClearView.Model.Parameters.IParameter<double>? m_jogVelocity;
        private readonly Syraren.Applications.ClearView.Model.Parameters.IParameter<double>? m_speedLimit;
        private readonly Syraren.Applications.ClearView.ViewModel.Parameter.IParameterVM? m_speedLimitVm;
        private readonly Syraren.Applications.ClearView.Model.Parameters.IParameter<int>? m_stepResActive;
    }
}
