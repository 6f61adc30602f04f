/*
 * Runs a step-by-step auto-tune wizard for one node as a state machine over AutoTuneStates. Next
 * and Back work out a target state from CurrentState and the child view models, and SetNextStep
 * applies it, starting area setup where needed and clearing the per-state flags. Changes to the
 * alert and disable parameters arrive through event handlers. These can force the Shutdown state,
 * or finish a step that is waiting on the drive, using the m_exceptionsNextClicked and
 * m_enabledWarningNextClicked flags that Next sets. m_finished and m_safetyWarningAcknowledged
 * decide whether Cancel must ask for confirmation and stop tuning, and losing the network
 * connection marks the run finished.
 */
using System.Windows;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class AutoTuneVM : ObservableObject, IRebindToActiveNode
    {
        #region Private Variables

        private readonly INetwork m_network;
        /// <summary>
        /// Backing field for CurrentState; it is written only through the property, so bindings are
        /// always notified.
        /// </summary>
        private AutoTuneStates m_currentState;
        private readonly IAutoTuner m_autoTuner;
        private readonly IParamField m_alertsPresentField;
        private readonly IParameter<int> m_positionMeas;
        private readonly IParameter<int> m_stepsPerRev;
        private readonly IParamField m_disabledField;
        private readonly IBitFieldParam m_alertRegisterParam;
        private readonly NodeCommand m_clearExceptionsCommand;
        private readonly NodeCommand m_resetNodeCommand;
        /// <summary>
        /// Set when Next on EnabledWarning had to send the disable command.
        /// DisabledField_ValueChanged uses it to advance to SafetyWarning once the drive reports
        /// disabled, then clears it.
        /// </summary>
        private bool m_enabledWarningNextClicked;
        /// <summary>
        /// Set when Next on Shutdown had to send the clear-alerts command.
        /// AlertRegister_ValueChanged uses it to leave Shutdown once AlertPresent reads zero, then
        /// clears it.
        /// </summary>
        private bool m_exceptionsNextClicked;
        /// <summary>
        /// True once the run is over: the user confirmed Cancel, the connection was lost, or Next
        /// was pressed on Finish. Cancel then returns true without prompting.
        /// </summary>
        private bool m_finished;
        /// <summary>
        /// Set by Next when the safety warning is acknowledged. Until then Cancel returns true
        /// without pausing or stopping the tuner.
        /// </summary>
        private bool m_safetyWarningAcknowledged;

        #endregion

        #region Constructors

        /// <summary>
        /// This was added to support the BindingProxy used to get unit test data
        /// FOR UNIT TEST USE ONLY
        /// </summary>
        public AutoTuneVM()
            : this(ClearView.Instance.NetworkTree.ActiveNetwork, ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance)
        {
        }

        /// <summary>
        /// Requires a non-null node and network, and a node that exposes all five parameters looked
        /// up below. Otherwise it throws before subscribing to anything.
        /// </summary>
        internal AutoTuneVM(INetwork network, INode node, IParamVMFactory paramFactory)
        {
            if (node == null)
                throw new System.ArgumentNullException("node");
            if (network == null)
                throw new System.ArgumentNullException("network");

            // The && chain stops at the first lookup that fails, and the generic exception in the
            // else branch is thrown.
            if (node.TryGetField(ParameterKeys.Status_Alerts, "AlertPresent", out var a) &&
                node.TryGetBitFieldParam(ParameterKeys.Status_AlertReg, out var b) &&
                node.TryGetParam(ParameterKeys.Inp_PosnMeasured, out var c) &&
                node.TryGetParam(ParameterKeys.Motion_MoveDist_Steps, out var d) &&
                node.TryGetField(ParameterKeys.Status_RT, "Disabled", out var e))
            {
                m_alertsPresentField = a;
                m_alertRegisterParam = b;
                m_positionMeas = c;
                m_stepsPerRev = d;
                m_disabledField = e;
            }
            else
            {
                throw new System.Exception();
            }


            m_network = network;
            // Lets a lost connection mid-run end the wizard through OnNetworkPropertyChanged.
            m_network.PropertyChanged.AddHandler(OnNetworkPropertyChanged);

            // The alert register and the AlertPresent field both feed the same handler, which only
            // reads the AlertPresent value.
            m_alertRegisterParam.ValueChanged.AddHandler(AlertRegister_ValueChanged);
            m_alertsPresentField.ValueChanged.AddHandler(AlertRegister_ValueChanged);

            m_autoTuner = node.AutoTuner;

            // Clear-alerts is sent from Next in the Shutdown state; power stage reset is sent from
            // Cancel after tuning is stopped.
            m_clearExceptionsCommand = new NodeCommand(EventCollection.Instance, node, CommandKeysEnum.ClearAlerts);
            m_resetNodeCommand = new NodeCommand(EventCollection.Instance, node, CommandKeysEnum.PowerStageReset);

            DriveStatusViewModel = new DriveStatusVM(node, FieldVMFactory.Instance);
            DetailedExceptionsVM = new DetailedExceptionsVM(node, paramFactory, EventCollection.Instance);
            SafetyWarningVM = new SafetyWarningVM();
            TorqueLimitsVM = new TorqueLimitsVM(node, paramFactory);
            VelocityLimitsVM = new VelocityLimitsVM(node, paramFactory);
            MechanicalLimitsVM = new MechanicalLimitsVM();
            // AreaSetupVM, ProgressVM and DisableVM are given the same node, tuner or drive status
            // object that this class uses.
            AreaSetupVM = new AreaSetupVM(node, m_autoTuner, DriveStatusViewModel);
            ProgressVM = new ProgressVM(node, m_autoTuner);
            DisableVM = new DisableVM(node, paramFactory, DriveStatusViewModel);

            // Lets the EnabledWarning step advance once the drive actually reports disabled.
            m_disabledField.ValueChanged.AddHandler(DisabledField_ValueChanged);

            // A drive that is already disabled starts at Disable; otherwise the wizard opens at
            // the safety warning.
            CurrentState = DisableVM.MotorDisabled ? AutoTuneStates.Disable : AutoTuneStates.SafetyWarning;

            // Runs the alert check once at start, so a node that already has alerts opens in
            // Shutdown instead of the state chosen above.
            this.AlertRegister_ValueChanged(this, System.EventArgs.Empty);
        }


        #endregion

        #region Functions

        /// <summary>
        /// Acts only when Online turns false while the run is not finished. Setting m_finished
        /// means later events and Cancel show no further prompt.
        /// </summary>
        private void OnNetworkPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Online" && !m_network.Online && !m_finished)
            {
                App.ShowMessageBox(new MessageBoxParamGroup("Communication with ClearPath has been lost (USB cable unplugged?).\n\nThe Auto-Tune process will be stopped.\nAll ClearPath parameters will be returned to their previous settings."
                    ,"Node Offline",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information,
                    MessageBoxResult.OK));
                m_finished = true;
            }
        }

        /// <summary>
        /// Halt the tuning procedure
        /// </summary>
        public bool Cancel()
        {
            // In these three cases nothing is paused or stopped and the caller gets true straight
            // away.
            if (!m_network.Online || m_finished || !m_safetyWarningAcknowledged)
                return true;

            // Tuning is paused while the confirmation dialog is open.
            m_autoTuner.PauseTuning();

            // Only Yes ends the run: the tuner is stopped, the power stage reset is sent and true
            // is returned. No returns false, and this method leaves the tuner paused.
            if (App.ShowMessageBox(new MessageBoxParamGroup("All auto-tuning progress and settings will be lost if you cancel. Are you sure you want to do this?", "Cancel Auto-Tune?", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No)) == MessageBoxResult.Yes)
            {
                m_finished = true;
                m_autoTuner.StopTuning();
                m_resetNodeCommand.Execute(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any nonzero AlertPresent value forces Shutdown directly, whatever the current state,
        /// without going through SetNextStep. A zero value only matters after Next was pressed in
        /// Shutdown: it moves to Disable if the drive is disabled, otherwise to SafetyWarning.
        /// </summary>
        private void AlertRegister_ValueChanged(object sender, System.EventArgs args)
        {
            if (m_alertsPresentField.Value > 0)
            {
                CurrentState = AutoTuneStates.Shutdown;
            }
            else if (m_alertsPresentField.Value == 0 && m_exceptionsNextClicked)
            {
                SetNextStep(m_disabledField.Value == 1 ? AutoTuneStates.Disable : AutoTuneStates.SafetyWarning);
                m_exceptionsNextClicked = false;
            }
        }

        /// <summary>
        /// Finishes a pending EnabledWarning step, but only when Disabled reads 1 and Next had sent
        /// the disable command.
        /// </summary>
        private void DisabledField_ValueChanged(object sender, System.EventArgs e)
        {
            if (m_disabledField.Value == 1 && m_enabledWarningNextClicked)
            {
                SetNextStep(AutoTuneStates.SafetyWarning);
                m_enabledWarningNextClicked = false;
            }
        }


        /// <summary>
        /// Move one to the next step of the tuning procedure
        /// </summary>
        public void Next()
        {
            // Each case either leaves nextState equal to CurrentState because the step is not
            // complete, or picks the next step. SetNextStep is called only when the state changes.
            AutoTuneStates nextState = CurrentState;

            switch (CurrentState)
            {
                // Stays on the safety warning until the child view model reports it acknowledged.
                case AutoTuneStates.SafetyWarning:
                    if (SafetyWarningVM.SafetyWarningAcknowledged)
                    {
                        m_safetyWarningAcknowledged = true;
                        nextState = AutoTuneStates.TorqueLimit;
                    }
                    break;
                case AutoTuneStates.TorqueLimit:
                    nextState = AutoTuneStates.VelocityLimit;
                    break;
                case AutoTuneStates.VelocityLimit:
                    nextState = AutoTuneStates.MechanicalLimits;
                    break;
                case AutoTuneStates.MechanicalLimits:
                    // Rotary motion is bidirectional with both jog directions enabled, and no
                    // stroke limits are written here.
                    if (MechanicalLimitsVM.RotationLimited == RotationLimitation.Rotary)
                    {
                        m_autoTuner.Inputs.Unidirectional = false;
                        DisableVM.PositiveJogEnabled = true;
                        DisableVM.NegativeJogEnabled = true;
                    }
                    else
                    {
                        // Example: position 1000 and m_stepsPerRev 800 give StrokeMin = 1000 -
                        // 1000 = 0 and StrokeMax = 0 + 22000 = 22000. That is a window of 27.5
                        // times the value, starting 1.25 times below the current position. The
                        // (int) casts truncate, so 801 * 1.25 = 1001.25 becomes 1001.
                        m_autoTuner.Inputs.StrokeMin = m_positionMeas.Value - (int)(m_stepsPerRev.Value * 1.25);
                        m_autoTuner.Inputs.StrokeMax = m_autoTuner.Inputs.StrokeMin + (int)(m_stepsPerRev.Value * 27.5);

                        switch (MechanicalLimitsVM.DirectionLimitStyle)
                        {
                            case DirectionLimitation.Bidirectional:
                                m_autoTuner.Inputs.Unidirectional = false;
                                DisableVM.PositiveJogEnabled = true;
                                DisableVM.NegativeJogEnabled = true;
                                break;
                            case DirectionLimitation.Clockwise:
                                m_autoTuner.Inputs.Unidirectional = true;
                                m_autoTuner.Inputs.StepDirPositive = false;
                                DisableVM.PositiveJogEnabled = false;
                                DisableVM.NegativeJogEnabled = true;
                                break;
                            case DirectionLimitation.CounterClockwise:
                                m_autoTuner.Inputs.Unidirectional = true;
                                m_autoTuner.Inputs.StepDirPositive = true;
                                DisableVM.PositiveJogEnabled = true;
                                DisableVM.NegativeJogEnabled = false;
                                break;
                        }
                    }

                    // Called for every rotation choice, after the inputs above are written.
                    m_autoTuner.SetupForAutoTune();

                    // Only Rotary goes through area setup, and Unlimited skips straight to
                    // Summary. Any other RotationLimited value keeps the wizard on
                    // MechanicalLimits even though setup has run.
                    if (MechanicalLimitsVM.RotationLimited == RotationLimitation.Rotary)
                    {
                        nextState = AutoTuneStates.AreaSetup;
                    }
                    else if (MechanicalLimitsVM.RotationLimited == RotationLimitation.Unlimited)
                    {
                        nextState = AutoTuneStates.Summary;
                    }
                    break;
                case AutoTuneStates.AreaSetup:
                    // Any other AreaSetupStyle keeps the wizard on this step.
                    if (AreaSetupVM.AreaSetupStyle == AreaSetupType.SetByUser)
                    {
                        nextState = AutoTuneStates.ManualAreaSetup;
                    }
                    else if (AreaSetupVM.AreaSetupStyle == AreaSetupType.Powered)
                    {
                        nextState = AutoTuneStates.PoweredAreaSetup;
                    }
                    break;
                case AutoTuneStates.ManualAreaSetup:
                    // Area setup is stopped before leaving, which pairs with the StartAreaSetup
                    // call that SetNextStep makes on entry.
                    if (AreaSetupVM.AreaSetupComplete)
                    {
                        AreaSetupVM.StopAreaSetup();
                        nextState = AutoTuneStates.Summary;
                    }
                    break;
                case AutoTuneStates.PoweredAreaSetup:
                    if (AreaSetupVM.AreaSetupComplete)
                    {
                        AreaSetupVM.StopAreaSetup();
                        nextState = AutoTuneStates.Summary;
                    }
                    break;
                case AutoTuneStates.Summary:
                    nextState = AutoTuneStates.AboutToBegin;
                    break;
                case AutoTuneStates.AboutToBegin:
                    // Progress is reset before each run starts.
                    ProgressVM.Reset();
                    nextState = AutoTuneStates.Progress;
                    break;
                case AutoTuneStates.Progress:
                    // An aborted run returns to the safety warning; a completed run moves on to
                    // disabling the motor.
                    if (ProgressVM.AutoTuneAborted)
                    {
                        nextState = AutoTuneStates.SafetyWarning;
                    }
                    else
                    {
                        nextState = AutoTuneStates.Disable;
                    }
                    break;
                case AutoTuneStates.Disable:
                    // Finish is reached only once the drive reports Disabled as 1.
                    if (m_disabledField.Value == 1)
                    {
                        nextState = AutoTuneStates.Finish;
                    }
                    break;
                case AutoTuneStates.Finish:
                    // Finish has no following state; Next only marks the run finished, so Cancel
                    // stops prompting.
                    m_finished = true;
                    break;
                case AutoTuneStates.EnabledWarning:
                    // If the drive is already disabled, the wizard moves on. Otherwise it sends
                    // the disable command and leaves DisabledField_ValueChanged to advance when
                    // the field changes.
                    if (m_disabledField.Value == 1)
                    {
                        nextState = AutoTuneStates.SafetyWarning;
                    }
                    else
                    {
                        m_enabledWarningNextClicked = true;
                        DisableVM.DisableMotor.Execute(this);
                    }
                    break;
                case AutoTuneStates.Shutdown:
                    // Same pattern as EnabledWarning: with no alerts it moves on at once,
                    // otherwise it clears alerts and leaves AlertRegister_ValueChanged to advance.
                    if (m_alertsPresentField.Value == 0)
                    {
                        nextState = (m_disabledField.Value == 1 ? AutoTuneStates.Disable : AutoTuneStates.SafetyWarning);
                        m_exceptionsNextClicked = false;
                    }
                    else
                    {
                        m_exceptionsNextClicked = true;
                        m_clearExceptionsCommand.Execute(this);
                    }
                    break;
                default:
                    // Any AutoTuneStates value not handled above throws.
                    throw new System.NotImplementedException();
            }

            if (CurrentState != nextState)
            {
                SetNextStep(nextState);
            }
        }

        /// <summary>
        /// Move one to the previous step of the tuning procedure
        /// </summary>
        public void Back()
        {
            // Back never goes before SafetyWarning. The warning, Disable, Finish and Shutdown
            // states ignore it.
            AutoTuneStates nextState = CurrentState;

            switch (CurrentState)
            {
                case AutoTuneStates.TorqueLimit:
                    nextState = AutoTuneStates.SafetyWarning;
                    break;
                case AutoTuneStates.VelocityLimit:
                    nextState = AutoTuneStates.TorqueLimit;
                    break;
                case AutoTuneStates.MechanicalLimits:
                    nextState = AutoTuneStates.VelocityLimit;
                    break;
                case AutoTuneStates.AreaSetup:
                    nextState = AutoTuneStates.MechanicalLimits;
                    break;
                case AutoTuneStates.ManualAreaSetup:
                    AreaSetupVM.StopAreaSetup();
                    nextState = AutoTuneStates.AreaSetup;
                    break;
                case AutoTuneStates.PoweredAreaSetup:
                    AreaSetupVM.StopAreaSetup();
                    nextState = AutoTuneStates.AreaSetup;
                    break;
                // Summary always goes back to MechanicalLimits, whichever path reached it.
                case AutoTuneStates.Summary:
                    nextState = AutoTuneStates.MechanicalLimits;
                    break;
                case AutoTuneStates.AboutToBegin:
                    nextState = AutoTuneStates.Summary;
                    break;
                case AutoTuneStates.Progress:
                    // The emergency stop is sent only if the command allows it. The state then
                    // returns to AboutToBegin with progress reset either way.
                    if (ProgressVM.EStopAutoTune.CanExecute(this))
                    {
                        ProgressVM.EStopAutoTune.Execute(this);
                    }
                    nextState = AutoTuneStates.AboutToBegin;
                    ProgressVM.Reset();
                    break;
                case AutoTuneStates.EnabledWarning:
                case AutoTuneStates.SafetyWarning:
                case AutoTuneStates.Disable:
                case AutoTuneStates.Finish:
                case AutoTuneStates.Shutdown:
                    break;
                default:
                    throw new System.NotImplementedException();
            }

            if (CurrentState != nextState)
            {
                SetNextStep(nextState);
            }
        }

        /// <summary>
        /// Applies a transition. Entering either area setup state starts area setup first, and
        /// entering EnabledWarning or Shutdown clears its pending flag so that a fresh Next press
        /// is needed. States not listed throw.
        /// </summary>
        private void SetNextStep(AutoTuneStates nextState)
        {
            switch (nextState)
            {
                case AutoTuneStates.ManualAreaSetup:
                case AutoTuneStates.PoweredAreaSetup:
                    AreaSetupVM.StartAreaSetup();
                    CurrentState = nextState;
                    break;
                case AutoTuneStates.SafetyWarning:
                case AutoTuneStates.TorqueLimit:
                case AutoTuneStates.VelocityLimit:
                case AutoTuneStates.MechanicalLimits:
                case AutoTuneStates.AreaSetup:
                case AutoTuneStates.Summary:
                case AutoTuneStates.AboutToBegin:
                case AutoTuneStates.Progress:
                case AutoTuneStates.Disable:
                    CurrentState = nextState;
                    break;
                case AutoTuneStates.Finish:
                    // Entering Finish sets m_finished to false; Next pressed on Finish sets it
                    // back to true.
                    m_finished = false;
                    CurrentState = nextState;
                    break;
                case AutoTuneStates.EnabledWarning:
                    m_enabledWarningNextClicked = false;
                    CurrentState = nextState;
                    break;
                case AutoTuneStates.Shutdown:
                    m_exceptionsNextClicked = false;
                    CurrentState = nextState;
                    break;
                default:
                    throw new System.NotImplementedException();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The current step in the tuning procedure
        /// </summary>
        public AutoTuneStates CurrentState
        {
            get => m_currentState;
            // SetProperty raises change notification only when the value differs.
            private set { SetProperty(ref m_currentState, value); }
        }

        public DriveStatusVM DriveStatusViewModel { get; }

        public DetailedExceptionsVM DetailedExceptionsVM { get; }

        /// <summary>
        /// Motor shaft will rotate
        /// </summary>
        public SafetyWarningVM SafetyWarningVM { get; }

        /// <summary>
        /// Ensure motor parameters are in risk
        /// </summary>
        public TorqueLimitsVM TorqueLimitsVM { get; }

        /// <summary>
        /// Ensure motor parameters are in risk
        /// </summary>
        public VelocityLimitsVM VelocityLimitsVM { get; }

        /// <summary>
        /// What are the mechanical limits for the motor?
        /// </summary>
        public MechanicalLimitsVM MechanicalLimitsVM { get; }

        /// <summary>
        /// Setup the area the motor will tune
        /// </summary>
        public AreaSetupVM AreaSetupVM { get; }

        /// <summary>
        /// Auto-Tune in progress
        /// </summary>
        public ProgressVM ProgressVM { get; }

        /// <summary>
        /// Motor is disabled and able to freewheel
        /// </summary>
        public DisableVM DisableVM { get; }

        /// <summary>
        /// The tuner inputs that Next writes from the mechanical limits choice.
        /// </summary>
        public Inputs Inputs => m_autoTuner.Inputs;

        #endregion

        #region IDisposable Methods

        /// <summary>
        /// Guarded by IsDisposed. Detaches the four handlers added in the constructor, then
        /// disposes both commands and all nine child view models.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    m_network.PropertyChanged.RemoveHandler(OnNetworkPropertyChanged);
                    m_alertRegisterParam.ValueChanged.RemoveHandler(AlertRegister_ValueChanged);
                    m_alertsPresentField.ValueChanged.RemoveHandler(AlertRegister_ValueChanged);
                    m_disabledField.ValueChanged.RemoveHandler(DisabledField_ValueChanged);
                    m_clearExceptionsCommand.Dispose();
                    m_resetNodeCommand.Dispose();
                    DriveStatusViewModel.Dispose();
                    DetailedExceptionsVM.Dispose();
                    SafetyWarningVM.Dispose();
                    TorqueLimitsVM.Dispose();
                    VelocityLimitsVM.Dispose();
                    MechanicalLimitsVM.Dispose();
                    AreaSetupVM.Dispose();
                    ProgressVM.Dispose();
                    DisableVM.Dispose();
                }
            }
        }

        #endregion
    }
}
