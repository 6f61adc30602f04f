/*
 * Drives a servo auto-tune wizard as a state machine over AutoTuneStates, with one child view
 * model per page and a shared IAutoTuner that holds the tuning inputs. Next and Back choose the
 * target state for the current page, and SetNextStep applies it and starts area setup where a page
 * needs it. Drive events can also move the wizard: an alert forces Shutdown, and clearing the
 * alerts returns to the remembered page. A disabled-bit change finishes the EnabledWarning step
 * after the motor was told to disable, and losing the network stops updates. m_finished is shared
 * by Cancel and the offline handler, and Dispose releases the tuner, the handlers and every child
 * view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune;
using Syraren.Utilities.MvvmToolKit;
using AreaSetupVM = Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune.AreaSetupVM;
using SafetyWarningVM = Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune.SafetyWarningVM;

namespace Syraren.Applications.ClearView.ViewModel {
    public class AutoTuneVM : ObservableObject, IRebindToActiveNode, IDisposable {
        private readonly INetwork m_network;
        /// <summary>
        /// Backing field for CurrentState; it is written only through the property setter so that
        /// bound views get change notifications.
        /// </summary>
        private AutoTuneStates m_currentState;
        private readonly IAutoTuner m_autoTuner;
        private readonly IParamField m_alertsPresentField;
        private readonly IParameter<int> m_positionMeas;
        private readonly IParameter<int> m_stepsPerRev;
        private readonly IParamField m_disabledField;
        private readonly IParamField m_enableReq;
        private readonly IParameter<int> m_encDensity;
        private readonly IParameter<double> m_eStopDec;
        private readonly IParameter<double> m_jogVelLim;
        private readonly IParameter<double> m_jogAccLim;
        private readonly IParameter<double> m_atMaxVel;
        private readonly IBitFieldParam m_alertRegisterParam;
        private readonly NodeCommand m_clearExceptionsCommand;
        private readonly NodeCommand m_resetNodeCommand;
        /// <summary>
        /// Set when Next on EnabledWarning sent a disable command, so DisabledField_ValueChanged
        /// moves to SafetyWarning once the drive reports disabled.
        /// </summary>
        private bool m_enabledWarningNextClicked;
        /// <summary>
        /// Set when Next on Shutdown sent the clear-alerts command, so AlertRegister_ValueChanged
        /// leaves Shutdown once AlertPresent reads zero.
        /// </summary>
        private bool m_exceptionsNextClicked;
        /// <summary>
        /// True once the wizard is over, either by cancel, lost connection or Next on Finish;
        /// Cancel then closes without asking, and the offline message is not shown again.
        /// </summary>
        private bool m_finished;
        /// <summary>
        /// Set only in Next when the safety page is acknowledged; before that Cancel returns true
        /// without stopping the tuner or resetting the node.
        /// </summary>
        private bool m_safetyWarningAcknowledged;
        /// <summary>
        /// The page to return to after Shutdown, kept so an alert mid-wizard does not lose the
        /// user's place.
        /// </summary>
        private AutoTuneStates m_lastStateBeforeShutdown;

        /// <summary>
        /// Binds to whichever network and node are active in the application when the window is
        /// created.
        /// </summary>
        public AutoTuneVM() : this(ClearView.Instance.NetworkTree.ActiveNetwork, ClearView.Instance.NetworkTree.ActiveNode, Parameter.ParamVMFactory.Instance) {
        }

        internal AutoTuneVM(INetwork network, INode node, Parameter.IParamVMFactory paramFactory) {
            if(node == null) {
                throw new ArgumentNullException(nameof(node));
            }
            if(network == null) {
                throw new ArgumentNullException(nameof(network));
            }
            // Encoder resolution, both jog limits and the max velocity are optional; whatever the
            // lookups give is stored as is, and the Progress step null-checks these fields before
            // use.
            node.TryGetParam<int>(sFndCLIWrapper.ParameterKeys.EncoderResolution, out IParameter<int> encDensityParam);
            IParamField enableReqParam = null;
            IParameter<double> eStopDecelParam;
            // IP-native nodes keep the enable request and e-stop deceleration under different
            // register keys and field names than other nodes.
            if(node is IIpNativeNode) {
                node.TryGetField(sFndCLIWrapper.ParameterKeys.PNID_IP_CONTROLWORD, "Enable Request", out enableReqParam);
                node.TryGetParam(sFndCLIWrapper.ParameterKeys.EstopDecel, out eStopDecelParam);
            } else {
                node.TryGetField(sFndCLIWrapper.ParameterKeys.OutputRegister, "EnableReq", out enableReqParam);
                node.TryGetParam(sFndCLIWrapper.ParameterKeys.EstopDecel, out eStopDecelParam);
            }
            node.TryGetParam<double>(sFndCLIWrapper.ParameterKeys.VelocityLimit, out IParameter<double> jogVelLimit);
            node.TryGetParam<double>(sFndCLIWrapper.ParameterKeys.AccelLimit, out IParameter<double> jogAccelLimit);
            node.TryGetParam<double>(sFndCLIWrapper.ParameterKeys.AutoTuneMaxVelocity, out IParameter<double> maxVelocityParam);
            // These six lookups are required: if any field or parameter is missing, or no enable
            // request was found above, construction fails with InvalidOperationException.
            if(node.TryGetField(sFndCLIWrapper.ParameterKeys.Status1Rt, "AlertPresent", out var alertsPresentField) && node.TryGetBitFieldParam(sFndCLIWrapper.ParameterKeys.AlertRegisterMask, out IBitFieldParam alertRegister) && node.TryGetParam<int>(sFndCLIWrapper.ParameterKeys.PositionMeas, out IParameter<int> positionMeasured) && node.TryGetParam<int>(sFndCLIWrapper.ParameterKeys.StepResolution, out IParameter<int> stepsPerRevolution) && node.TryGetField(sFndCLIWrapper.ParameterKeys.Status1Rt, "Disabled", out var disabledField) && enableReqParam != null) {
                m_alertsPresentField = alertsPresentField;
                m_alertRegisterParam = alertRegister;
                m_positionMeas = positionMeasured;
                m_stepsPerRev = stepsPerRevolution;
                m_disabledField = disabledField;
                m_enableReq = enableReqParam;
                m_encDensity = encDensityParam;
                m_eStopDec = eStopDecelParam;
                m_jogVelLim = jogVelLimit;
                m_jogAccLim = jogAccelLimit;
                m_atMaxVel = maxVelocityParam;
            } else {
                throw new InvalidOperationException("Error initializing AutoTune - AutoTuneVM: Node Parameter or Field missing.");
            }
            IAutoTuner autoTuner = node.AutoTuner;
            if(autoTuner == null) {
                throw new NotSupportedException("Window not supported if there is no AutoTuner");
            }
            m_autoTuner = autoTuner;
            // True only for the NODEID_IP id, not for the other ids listed in AllowedNodes.
            IsIP = node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP;
            m_network = network;

            // WeakReferencing for PropertyChanged
            m_network.PropertyChanged.AddHandler(Network_PropertyChanged);
            // Both the alert register and the status AlertPresent field feed the same handler, so a
            // change to either re-checks whether Shutdown must be entered or left.
            m_alertRegisterParam.ValueChanged.AddHandler(AlertRegister_ValueChanged);
            m_alertsPresentField.ValueChanged.AddHandler(AlertRegister_ValueChanged);
            m_clearExceptionsCommand = new NodeCommand(node, CommandKey.AlertsClear);
            m_resetNodeCommand = new ViewModel.Node.Commands.ResetNode(node);
            DriveStatusViewModel = new DriveStatusVM(node, FieldVMFactory.Instance);
            DetailedExceptionsVM = new DetailedExceptionsVM(node, paramFactory);
            SafetyWarningVM = new SafetyWarningVM();
            TorqueLimitsVM = new TorqueLimitsVM(node, paramFactory);
            VelocityLimitsVM = new VelocityLimitsVM(node, paramFactory);
            MechanicalLimitsVM = new MechanicalLimitsVM();
            AreaSetupVM = new AreaSetupVM(node, m_autoTuner, DriveStatusViewModel);
            ProgressVM = new ProgressVM(node, m_autoTuner);
            DisableVM = new DisableVM(node, paramFactory, DriveStatusViewModel, m_autoTuner);
            // Hooked only after DisableVM exists and before the first state is chosen, so a
            // disable during setup is seen.
            m_disabledField.ValueChanged.AddHandler(DisabledField_ValueChanged);
            // A drive that is disabled with no pending enable request starts at the safety
            // warning; any other combination starts at EnabledWarning, which asks the user to
            // disable first.
            CurrentState = m_disabledField.Value == 1 && m_enableReq.Value == 0 ? AutoTuneStates.SafetyWarning : AutoTuneStates.EnabledWarning;
            // Seeds the return page, so an alert raised right away comes back to the same starting
            // page.
            m_lastStateBeforeShutdown = CurrentState;
            // Runs the alert check once by hand so that a drive already in alert opens straight on
            // the Shutdown page.
            AlertRegister_ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds a new list on every read; it names the node ids this wizard accepts.
        /// </summary>
        public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => new List<sFndCLIWrapper.cliNodeIds> {
            sFndCLIWrapper.cliNodeIds.NODEID_CS,
            sFndCLIWrapper.cliNodeIds.NODEID_EC,
            sFndCLIWrapper.cliNodeIds.NODEID_IP,
            sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE
        };

        public bool IsIP { get; }

        /// <summary>
        /// Acts only on the transition to offline, and only while the wizard is not finished, so
        /// the message appears at most once.
        /// </summary>
        private void Network_PropertyChanged(object sender, PropertyChangedEventArgs args) {
            if(args.PropertyName == nameof(m_network.Online) && !m_network.Online && !m_finished) {
                ProgressVM.StopUpdates();
                // The line saying parameters will be restored is added only while the progress
                // page's Next is not yet enabled, i.e. before a run has produced a result the user
                // can keep.
                App.ShowMessageBox.Invoke(new MessageBoxParamGroup("Communication with ClearPath has been lost (USB cable unplugged?).\n\nThe Auto-Tune process will be stopped." +
                                                                   (ProgressVM.NextEnabled ? string.Empty : "\nAll ClearPath parameters will be returned to their previous settings."), "Node Offline", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK));
                m_finished = true;
            }
        }

        /// <summary>
        /// Returns true when the window may close without asking: offline, already finished, before
        /// the safety warning was acknowledged, or once progress allows Next. Otherwise tuning is
        /// paused before the question; Yes stops tuning, resets the node and returns true, No
        /// returns false.
        /// </summary>
        public bool Cancel() {
            if(!m_network.Online || m_finished || !m_safetyWarningAcknowledged || ProgressVM.NextEnabled) {
                return true;
            }
            m_autoTuner.PauseTuning();
            if(App.ShowMessageBox.Invoke(new MessageBoxParamGroup("All auto-tuning progress and settings will be lost if you cancel. Are you sure you want to do this?", "Cancel Auto-Tune?", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No)) == MessageBoxResult.Yes) {
                m_finished = true;
                m_autoTuner.StopTuning();
                // Resetting the node is what the message promises: settings made during tuning are
                // dropped.
                m_resetNodeCommand.Execute(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any alert forces Shutdown. When AlertPresent returns to zero, the wizard leaves Shutdown
        /// only if the user pressed Next there, i.e. cleared the alerts from the wizard.
        /// </summary>
        private void AlertRegister_ValueChanged(object sender, EventArgs args) {
            if(m_alertsPresentField.Value > 0) {
                // Without this check a second alert while already in Shutdown would overwrite the
                // saved page with Shutdown, and the wizard could never leave it.
                if(CurrentState != AutoTuneStates.Shutdown) {
                    m_lastStateBeforeShutdown = CurrentState;
                }
                CurrentState = AutoTuneStates.Shutdown;
            } else if(m_alertsPresentField.Value == 0 && m_exceptionsNextClicked) {
                // Check in case move node to state Ready to Enable while in exceptions view (AutoTuneState.Shutdown)
                if(m_lastStateBeforeShutdown == AutoTuneStates.EnabledWarning || SafetyWarningVM.SafetyWarningAcknowledged == false) {
                    // Refresh rereads the registers so the decision below is not made on cached
                    // values.
                    m_disabledField.Refresh();
                    m_enableReq.Refresh();
                    m_lastStateBeforeShutdown = m_disabledField.Value == 1 && m_enableReq.Value == 0 ? AutoTuneStates.SafetyWarning : AutoTuneStates.EnabledWarning;
                }
                SetNextStep(m_lastStateBeforeShutdown);
                m_exceptionsNextClicked = false;
            }
        }

        /// <summary>
        /// Completes the disable requested from the EnabledWarning page; a disabled bit seen
        /// without that request is ignored.
        /// </summary>
        private void DisabledField_ValueChanged(object sender, EventArgs e) {
            if(m_disabledField.Value == 1 && m_enabledWarningNextClicked) {
                SetNextStep(AutoTuneStates.SafetyWarning);
                m_enabledWarningNextClicked = false;
            }
        }

        /// <summary>
        /// Drives which wizard page the view shows; only SetNextStep and the constructor assign it.
        /// </summary>
        public AutoTuneStates CurrentState {
            get => m_currentState;
            private set => SetProperty(ref m_currentState, value);
        }

        /// <summary>
        /// Works out the next page from the current one and applies it through SetNextStep only if
        /// it differs, so a page whose condition is not met (unacknowledged safety warning,
        /// incomplete area setup, motor still enabled) stays put.
        /// </summary>
        public void Next() {
            AutoTuneStates nextState = CurrentState;
            switch(CurrentState) {
                case AutoTuneStates.SafetyWarning:
                    if(SafetyWarningVM.SafetyWarningAcknowledged) {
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
                    // A limited-rotation axis is always tuned in both directions, and the travel
                    // is set later by the area setup pages.
                    if(MechanicalLimitsVM.RotationLimited == RotationLimitation.Limited) {
                        m_autoTuner.Inputs.Unidirectional = false;
                        DisableVM.PositiveJogEnabled = true;
                        DisableVM.NegativeJogEnabled = true;
                    } else {
                        // Unlimited rotation sets a fixed stroke around the measured position.
                        // With 6400 steps per revolution and position 0, StrokeMin = 0 - 8000 =
                        // -8000 and StrokeMax = -8000 + 176000 = 168000; the casts drop fractions,
                        // so 6399 steps gives 7998 rather than 7998.75.
                        m_autoTuner.Inputs.StrokeMin = m_positionMeas.Value - (int)(m_stepsPerRev.Value * 1.25);
                        m_autoTuner.Inputs.StrokeMax = m_autoTuner.Inputs.StrokeMin + (int)(m_stepsPerRev.Value * 27.5);
                        switch(MechanicalLimitsVM.DirectionLimitStyle) {
                            case DirectionLimitation.Bidirectional:
                                m_autoTuner.Inputs.Unidirectional = false;
                                DisableVM.PositiveJogEnabled = true;
                                DisableVM.NegativeJogEnabled = true;
                                break;

                            // Clockwise-only tuning steps in the negative direction, so only
                            // negative jogging is left enabled; counter-clockwise mirrors this.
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
                    // Called after every input above is written, so the tuner is prepared with the
                    // final stroke and direction.
                    m_autoTuner.SetupForAutoTune();
                    // Limited axes go on to define their travel area, and unlimited ones skip
                    // straight to the summary.
                    if(MechanicalLimitsVM.RotationLimited == RotationLimitation.Limited) {
                        nextState = AutoTuneStates.AreaSetup;
                    } else if(MechanicalLimitsVM.RotationLimited == RotationLimitation.Unlimited) {
                        nextState = AutoTuneStates.Summary;
                    }
                    break;
                case AutoTuneStates.AreaSetup:
                    if(AreaSetupVM.AreaSetupStyle == AreaSetupType.Manual) {
                        nextState = AutoTuneStates.ManualAreaSetup;
                    } else if(AreaSetupVM.AreaSetupStyle == AreaSetupType.Powered) {
                        nextState = AutoTuneStates.PoweredAreaSetup;
                    }
                    break;
                case AutoTuneStates.ManualAreaSetup:
                    if(AreaSetupVM.AreaSetupComplete) {
                        // Area setup is stopped before leaving, since SetNextStep started it on
                        // entering either area page.
                        AreaSetupVM.StopAreaSetup();
                        nextState = AutoTuneStates.Summary;
                    }
                    break;
                case AutoTuneStates.PoweredAreaSetup:
                    if(AreaSetupVM.AreaSetupComplete) {
                        AreaSetupVM.StopAreaSetup();
                        nextState = AutoTuneStates.Summary;
                    }
                    break;
                case AutoTuneStates.Summary:
                    nextState = AutoTuneStates.AboutToBegin;
                    break;
                case AutoTuneStates.AboutToBegin:
                    // Clears any earlier run's progress before the progress page starts.
                    ProgressVM.Reset();
                    nextState = AutoTuneStates.Progress;
                    break;
                case AutoTuneStates.Progress:
                    // After a run the jog limits are rewritten for the disable page. Acceleration
                    // takes the e-stop deceleration, and velocity takes the smaller of max
                    // velocity / 5 and twice the encoder density: 1000 and 800 give min(200, 1600)
                    // = 200.
                    nextState = AutoTuneStates.Disable;
                    if(m_jogAccLim != null && m_eStopDec != null) {
                        m_jogAccLim.ValueSetRequest(m_eStopDec.Value);
                    }
                    if(m_atMaxVel != null && m_jogVelLim != null && m_encDensity != null) {
                        m_jogVelLim.ValueSetRequest(Math.Min(m_atMaxVel.Value / 5.0, 2.0 * m_encDensity.Value));
                    }
                    break;
                case AutoTuneStates.Disable:
                    // Finish is reached only once the drive reports disabled; otherwise the page
                    // stays on Disable.
                    if(m_disabledField.Value == 1) {
                        nextState = AutoTuneStates.Finish;
                    }
                    break;
                case AutoTuneStates.Finish:
                    // Pressing Next on Finish only marks the wizard done; the state itself stays
                    // Finish.
                    m_finished = true;
                    break;
                case AutoTuneStates.EnabledWarning:
                    if(m_disabledField.Value == 1) {
                        nextState = AutoTuneStates.SafetyWarning;
                    } else {
                        m_enabledWarningNextClicked = true;
                        // The motor is still enabled, so the disable command is sent and the move
                        // to SafetyWarning waits for DisabledField_ValueChanged.
                        DisableVM.DisableMotor.Execute(this);
                    }
                    break;
                case AutoTuneStates.Shutdown:
                    // With no alerts left, the saved page is resumed. Only an EnabledWarning page
                    // is re-evaluated here, since the user may have disabled the drive while
                    // alerts were shown.
                    if(m_alertsPresentField.Value == 0) {
                        if(m_lastStateBeforeShutdown == AutoTuneStates.EnabledWarning) {
                            m_disabledField.Refresh();
                            m_enableReq.Refresh();
                            m_lastStateBeforeShutdown = m_disabledField.Value == 1 && m_enableReq.Value == 0 ? AutoTuneStates.SafetyWarning : AutoTuneStates.EnabledWarning;
                        }
                        nextState = m_lastStateBeforeShutdown;
                        m_exceptionsNextClicked = false;
                    } else {
                        // The flag is set before the command runs, so the alert change it causes
                        // is handled as a user-cleared exception.
                        m_exceptionsNextClicked = true;
                        m_clearExceptionsCommand.Execute(this);
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
            if(CurrentState != nextState) {
                SetNextStep(nextState);
            }
        }

        /// <summary>
        /// Steps back one page. Pages whose predecessor no longer applies (the warnings, Shutdown,
        /// Disable and Finish) stay where they are, and an unknown state throws.
        /// </summary>
        public void Back() {
            AutoTuneStates priorState = CurrentState;
            switch(CurrentState) {
                case AutoTuneStates.TorqueLimit:
                    priorState = AutoTuneStates.SafetyWarning;
                    break;
                case AutoTuneStates.VelocityLimit:
                    priorState = AutoTuneStates.TorqueLimit;
                    break;
                case AutoTuneStates.MechanicalLimits:
                    priorState = AutoTuneStates.VelocityLimit;
                    break;
                case AutoTuneStates.AreaSetup:
                    priorState = AutoTuneStates.MechanicalLimits;
                    break;
                case AutoTuneStates.ManualAreaSetup:
                    // Area setup is stopped on leaving either area page backwards as well,
                    // matching the start in SetNextStep.
                    AreaSetupVM.StopAreaSetup();
                    priorState = AutoTuneStates.AreaSetup;
                    break;
                case AutoTuneStates.PoweredAreaSetup:
                    AreaSetupVM.StopAreaSetup();
                    priorState = AutoTuneStates.AreaSetup;
                    break;
                case AutoTuneStates.Summary:
                    // Summary can be reached with or without area setup, so Back always returns to
                    // the choice on MechanicalLimits.
                    priorState = AutoTuneStates.MechanicalLimits;
                    break;
                case AutoTuneStates.AboutToBegin:
                    priorState = AutoTuneStates.Summary;
                    break;
                case AutoTuneStates.Progress:
                    // A run still in progress is e-stopped before returning, then progress is
                    // reset so AboutToBegin starts clean.
                    if(m_autoTuner.State == AutoTuneRunState.Running) {
                        ProgressVM.EStopAutoTune.Execute(this);
                    }
                    priorState = AutoTuneStates.AboutToBegin;
                    ProgressVM.Reset();
                    break;
                case AutoTuneStates.SafetyWarning:
                case AutoTuneStates.EnabledWarning:
                case AutoTuneStates.Shutdown:
                case AutoTuneStates.Finish:
                case AutoTuneStates.Disable:
                    break;
                default:
                    throw new NotImplementedException();
            }
            if(CurrentState != priorState) {
                SetNextStep(priorState);
            }
        }

        /// <summary>
        /// The only place the wizard changes page after construction, apart from the Shutdown entry
        /// in AlertRegister_ValueChanged. It runs the entry actions a page needs and throws on an
        /// unknown state.
        /// </summary>
        private void SetNextStep(AutoTuneStates nextState) {
            switch(nextState) {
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
                case AutoTuneStates.ManualAreaSetup:
                case AutoTuneStates.PoweredAreaSetup:
                    // Entering either area page starts area setup before the view switches to it.
                    AreaSetupVM.StartAreaSetup();
                    CurrentState = nextState;
                    break;
                case AutoTuneStates.Finish:
                    // Entering Finish clears m_finished, so Cancel and the offline handler act
                    // again until Next is pressed on Finish.
                    m_finished = false;
                    CurrentState = AutoTuneStates.Finish;
                    break;
                case AutoTuneStates.EnabledWarning:
                    // Entering a page fresh discards any pending disable or clear request, so a
                    // stale event cannot skip the page.
                    m_enabledWarningNextClicked = false;
                    CurrentState = AutoTuneStates.EnabledWarning;
                    break;
                case AutoTuneStates.Shutdown:
                    m_exceptionsNextClicked = false;
                    CurrentState = AutoTuneStates.Shutdown;
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public DriveStatusVM DriveStatusViewModel { get; }
        public DetailedExceptionsVM DetailedExceptionsVM { get; }
        public SafetyWarningVM SafetyWarningVM { get; }
        public TorqueLimitsVM TorqueLimitsVM { get; }
        public VelocityLimitsVM VelocityLimitsVM { get; }
        public MechanicalLimitsVM MechanicalLimitsVM { get; }
        public AreaSetupVM AreaSetupVM { get; }
        public ProgressVM ProgressVM { get; }
        public DisableVM DisableVM { get; }

        /// <summary>
        /// Exposes the tuner's live inputs for binding, the same object Next writes stroke and
        /// direction into.
        /// </summary>
        public Inputs Inputs => m_autoTuner.Inputs;

        #region IDisposable Support
        private bool m_disposed;

        /// <summary>
        /// Runs the cleanup once; later calls do nothing because of m_disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if(!m_disposed) {
                if(disposing) {
                    // The tracking error is reset only when the drive is still enabled;
                    // DoneOptimizing runs either way.
                    if(m_disabledField.Value == 0) {
                        m_autoTuner.ResetTrackingError();
                    }
                    m_autoTuner.DoneOptimizing();

                    // Unhooks the handlers added in the constructor so drive and network events no
                    // longer reach a closed wizard.
                    m_network.PropertyChanged.RemoveHandler(Network_PropertyChanged);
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

                m_disposed = true;
            }
        }

        /// <summary>
        /// Standard dispose pattern; there is no finalizer here, and SuppressFinalize covers
        /// derived types that add one.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
