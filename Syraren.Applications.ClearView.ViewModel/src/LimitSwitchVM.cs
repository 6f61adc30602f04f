/*
 * Models a dialog for configuring two limit-switch inputs (A and B). Each input gets a polarity
 * (stop when it turns on or off) and a stop direction, both read back from paired drive registers
 * when the model is built. Register change events recompute polarity first and then direction,
 * because direction is read from whichever register pair the polarity selects. Direction and
 * polarity changes refresh the plain-text summaries and the same-direction warning. On OK the code
 * checks that every enabled input is fully chosen, writes both register sets, sets the
 * output-source registers, and commits every shadow field.
 */
using CommunityToolkit.Mvvm.Input;

using System;
using System.Collections.Generic;
using System.Windows;

using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;

using ParamKeys = sFndCLIWrapper.ParameterKeys;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Subscribes to access-level, op-mode and register change events in the constructor; Dispose
    /// must run to remove those handlers.
    /// </summary>
    public class LimitSwitchVM : CommunityToolkit.Mvvm.ComponentModel.ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Binds to the network tree's currently active node and the shared field factory; throws
        /// if there is no active node.
        /// </summary>
        public LimitSwitchVM()
            :this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance)
        { }

        /// <summary>
        /// Maps the inverted flag to its label: true (inverted) means the input stops motion when
        /// it turns off.
        /// </summary>
        public IReadOnlyDictionary<bool, string> LimitSwitchPolarityDictionary { get; } = new Dictionary<bool, string>
        {
            [true] = "Turns Off",
            [false] = "Turns On",
        };

        /// <summary>
        /// Starts empty, then becomes null whenever the direction or polarity for that input is
        /// unset.
        /// </summary>
        private string m_summaryA = string.Empty,
                       m_summaryB = string.Empty;

        /// <summary>
        /// Reads every limit register into shadow fields, hooks their change events, then derives
        /// the initial polarity, direction and warning state.
        /// </summary>
        public LimitSwitchVM(INode node, IFieldVMFactory fieldVmFactory)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // Fails early if the node lacks this field, because IsDriveInStepAndDirectionMode
            // reads it on every op-mode change.
            if (!node.TryGetField(ParamKeys.ConfigApp, "Mode", out IParamField currentOpMode))
            {
                throw new ArgumentNullException($"{nameof(node)}", "Node did not contain the 'Current Op Mode' field in ConfigApp");
            }

            m_currentOpMode = currentOpMode;

            // The cancel command only sets DialogResult to false, so shadow values set in this
            // dialog are never committed.
            m_okCmd = new Syraren.Utilities.MvvmToolKit.RelayCommandWrapper(() => OkCommand());
            m_cancelCmd = new Syraren.Utilities.MvvmToolKit.RelayCommandWrapper(() => DialogResult = false);

            m_accessLevel = node.NodeAccessLevel;

            // Shadow fields are written by OkCommand and pushed to the drive only when SaveChanges
            // calls CommitValue on each of them.
            m_limitSwitchMode = fieldVmFactory.CreateShadow(node,       ParamKeys.ConfigApp,   "LimitMode");
            m_featPosLimA     = fieldVmFactory.CreateShadow(node,       ParamKeys.XpsFeatInPosLimit,    "Input A");
            m_featPosLimANot  = fieldVmFactory.CreateShadow(node,       ParamKeys.XpsFeatInPosLimit,    "Not Input A");
            m_featNegLimA     = fieldVmFactory.CreateShadow(node,       ParamKeys.XpsFeatInNegLimit,    "Input A");
            m_featNegLimANot  = fieldVmFactory.CreateShadow(node,       ParamKeys.XpsFeatInNegLimit,    "Not Input A");
            m_featPosLimB     = fieldVmFactory.CreateShadow(node,       ParamKeys.XpsFeatInPosLimit,    "Input B");
            m_featPosLimBNot  = fieldVmFactory.CreateShadow(node,       ParamKeys.XpsFeatInPosLimit,    "Not Input B");
            m_featNegLimB     = fieldVmFactory.CreateShadow(node,       ParamKeys.XpsFeatInNegLimit,    "Input B");
            m_featNegLimBNot  = fieldVmFactory.CreateShadow(node,       ParamKeys.XpsFeatInNegLimit,    "Not Input B");
            m_outSrcPosLim    = fieldVmFactory.CreateShadow(node,       ParamKeys.OutputRegister, "PosLimitHit");
            m_outSrcNegLim    = fieldVmFactory.CreateShadow(node,       ParamKeys.OutputRegister, "NegLimitHit");

            // Input enable flags are plain field models, not shadows: they are never written or
            // committed here, only read.
            InputAEnabled     = fieldVmFactory.Create(node,             ParamKeys.InputActions,                             "Input A as Limit Sensor");
            InputBEnabled     = fieldVmFactory.Create(node,             ParamKeys.InputActions,                             "Input B as Limit Sensor");

            // Each AddHandler here has a matching RemoveHandler in Dispose(bool); adding a
            // subscription without its removal keeps this model reachable from the node.
            m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
            m_currentOpMode.ValueChanged.AddHandler(OpMode_ValueChanged);

            m_featPosLimA.ValueChanged.AddHandler(FeatPosLimA_ValueChanged);
            m_featPosLimANot.ValueChanged.AddHandler(FeatPosLimANot_ValueChanged);
            m_featNegLimA.ValueChanged.AddHandler(FeatNegLimA_ValueChanged);
            m_featNegLimANot.ValueChanged.AddHandler(FeatNegLimANot_ValueChanged);

            m_featPosLimB.ValueChanged.AddHandler(FeatPosLimB_ValueChanged);
            m_featPosLimBNot.ValueChanged.AddHandler(FeatPosLimBNot_ValueChanged);
            m_featNegLimB.ValueChanged.AddHandler(FeatNegLimB_ValueChanged);
            m_featNegLimBNot.ValueChanged.AddHandler(FeatNegLimBNot_ValueChanged);

            // Order matters: each direction update reads the matching InputXInverted, so polarity
            // has to be derived first.
            UpdateInputAInverted();
            UpdateInputADirection();

            UpdateInputBInverted();
            UpdateInputBDirection();

            // Runs again after both directions are known, so the warning reflects the loaded state
            // even if neither direction setter changed its value.
            UpdateWarningTriangleVisible();
        }

        /// <summary>
        /// Lists the node types this dialog accepts; a new list is built on every read.
        /// </summary>
        public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => new List<sFndCLIWrapper.cliNodeIds>
        {
             sFndCLIWrapper.cliNodeIds.NODEID_CS,
             sFndCLIWrapper.cliNodeIds.NODEID_CP,
        };

        private readonly INodeAccessLevel m_accessLevel;
        private readonly IParamField m_currentOpMode;

        /// <summary>
        /// The node's access level decides Enabled, so a level change only needs to re-raise that
        /// property.
        /// </summary>
        private void Node_AccessLevelChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(Enabled));
        }

        /// <summary>
        /// Re-raises the step-and-direction flag so bindings re-read it whenever the op mode
        /// register changes.
        /// </summary>
        private void OpMode_ValueChanged(object sender, ValueChangedEventArgs<uint> args)
        {
            OnPropertyChanged(nameof(IsDriveInStepAndDirectionMode));
        }

        /// <summary>
        /// Compares enum values as integers, so Configurator and every higher level enable editing
        /// and saving.
        /// </summary>
        public bool Enabled => (int)m_accessLevel.Current >= (int)sFndCLIWrapper.cliNodeAccessLevel.FULL;

        /// <summary>
        /// True only for the two step-and-direction op modes (mechanical and effort); any other
        /// mode value gives false.
        /// </summary>
        public bool IsDriveInStepAndDirectionMode => m_currentOpMode.Value == (uint)OperatingMode.StepAndDirection
                                                  || m_currentOpMode.Value == (uint)OperatingMode.QuadratureAB;

        /// <summary>
        /// Each template takes the input letter; CheckForEmptyFields joins the lines, one per input
        /// at most.
        /// </summary>
        private const string DIRECTION_WARNING = "Please choose the stop direction for Input {0}.\n";
        private const string   POLARITY_WARNING = "Please choose when to stop for Input {0}.\n";

        private readonly IFieldShadowVM m_limitSwitchMode;
        private readonly IFieldShadowVM m_featPosLimA;
        private readonly IFieldShadowVM m_featPosLimANot;
        private readonly IFieldShadowVM m_featNegLimA;
        private readonly IFieldShadowVM m_featNegLimANot;
        private readonly IFieldShadowVM m_featPosLimB;
        private readonly IFieldShadowVM m_featPosLimBNot;
        private readonly IFieldShadowVM m_featNegLimB;
        private readonly IFieldShadowVM m_featNegLimBNot;

        private readonly IFieldShadowVM m_outSrcPosLim;
        private readonly IFieldShadowVM m_outSrcNegLim;

        public IFieldVM InputAEnabled { get; }
        public IFieldVM InputBEnabled { get; }

        /// <summary>
        /// Null means no polarity is chosen yet: the input is disabled, or none of its four
        /// registers is set.
        /// </summary>
        private bool? m_inputAInverted;
        private bool? m_inputBInverted;
        private LimitSwitchDirection m_limitInputADirection;
        private LimitSwitchDirection m_limitInputBDirection;
        private bool m_warningTriangleVisible;

        /// <summary>
        /// For example: input enabled with only its "Not" positive register set gives true; enabled
        /// with only the plain negative register set gives false; enabled with no register set, or
        /// disabled, gives null.
        /// </summary>
        private void UpdateInputAInverted()
        {
            // Input A should not be inverted if it is disabled or its registers do not choose an option for polarity
            if(InputAEnabled.ValueBool && (m_featPosLimANot.ValueBool || m_featNegLimANot.ValueBool || m_featPosLimA.ValueBool || m_featNegLimA.ValueBool))
            {
                InputAInverted = m_featPosLimANot.ValueBool || m_featNegLimANot.ValueBool;
            }
            else
            {
                InputAInverted = null;
            }

            // Raised explicitly so that bindings refresh even when the value is unchanged and
            // SetProperty did not notify.
            OnPropertyChanged(nameof(InputAInverted));
        }

        /// <summary>
        /// The summary is rebuilt on every set, even if the value is unchanged, because it also
        /// depends on the direction.
        /// </summary>
        public bool? InputAInverted
        {
            get => m_inputAInverted;
            set
            {
                SetProperty(ref m_inputAInverted, value);
                UpdateSummaryA();
            }
        }

        private void UpdateInputBInverted()
        {
            // Input B should not be inverted if it is disabled or its registers do not choose an option for polarity
            if (InputBEnabled.ValueBool && (m_featPosLimBNot.ValueBool || m_featNegLimBNot.ValueBool || m_featPosLimB.ValueBool || m_featNegLimB.ValueBool))
            {
                InputBInverted = m_featPosLimBNot.ValueBool || m_featNegLimBNot.ValueBool;
            }
            else
            {
                InputBInverted = null;
            }

            OnPropertyChanged(nameof(InputBInverted));
        }

        public bool? InputBInverted
        {
            get => m_inputBInverted;
            set
            {
                SetProperty(ref m_inputBInverted, value);
                UpdateSummaryB();
            }
        }

        /// <summary>
        /// Enabled with unknown polarity (null) leaves the direction as it was. Otherwise it reads
        /// the "Not" register pair when inverted and the plain pair when not.
        /// </summary>
        private void UpdateInputADirection()
        {
            if (!InputAEnabled.ValueBool) // Input A disabled
            {
                InputADirection = LimitSwitchDirection.None;
            }
            else if (InputAInverted is bool inputAInverted)
            {
                // If input is inverted
                if (inputAInverted)
                {
                    InputADirection = GetFeatureDirection(m_featPosLimANot, m_featNegLimANot);
                }
                else
                {
                    InputADirection = GetFeatureDirection(m_featPosLimA, m_featNegLimA);
                }
            }
        }

        /// <summary>
        /// Every direction change re-checks the shared-direction warning and rebuilds this input's
        /// summary.
        /// </summary>
        public LimitSwitchDirection InputADirection
        {
            get => m_limitInputADirection;
            set
            {
                SetProperty(ref m_limitInputADirection, value);
                UpdateWarningTriangleVisible();
                UpdateSummaryA();
            }
        }

        private void UpdateInputBDirection()
        {
            if (!InputBEnabled.ValueBool) // Input B disabled
            {
                InputBDirection = LimitSwitchDirection.None;
            }
            else if (InputBInverted is bool inputBInverted)
            {
                // If input is inverted
                if (inputBInverted)
                {
                    InputBDirection = GetFeatureDirection(m_featPosLimBNot, m_featNegLimBNot);
                }
                else
                {
                    InputBDirection = GetFeatureDirection(m_featPosLimB, m_featNegLimB);
                }
            }
        }

        public LimitSwitchDirection InputBDirection
        {
            get => m_limitInputBDirection;
            set
            {
                SetProperty(ref m_limitInputBDirection, value);
                UpdateWarningTriangleVisible();
                UpdateSummaryB();
            }
        }

        /// <summary>
        /// Shown only when both inputs stop the same direction and it is not None; for example A =
        /// Ccw and B = Ccw shows it, while A = None and B = None hides it.
        /// </summary>
        private void UpdateWarningTriangleVisible()
        {
            WarningTriangleVisible = m_limitInputADirection == m_limitInputBDirection && m_limitInputADirection != LimitSwitchDirection.None;
        }

        public bool WarningTriangleVisible
        {
            get => m_warningTriangleVisible;
            set
            {
                SetProperty(ref m_warningTriangleVisible, value);
            }
        }

        /// <summary>
        /// A plain register change can move polarity from unset to not inverted, so polarity is
        /// recomputed before direction and warning.
        /// </summary>
        private void FeatPosLimA_ValueChanged(object sender, EventArgs args)
        {
            UpdateInputAInverted();
            UpdateInputADirection();
            UpdateWarningTriangleVisible();
        }

        /// <summary>
        /// A "Not" register change can flip polarity, so polarity is recomputed before the
        /// direction that depends on it.
        /// </summary>
        private void FeatPosLimANot_ValueChanged(object sender, EventArgs args)
        {
            UpdateInputAInverted();
            UpdateInputADirection();
            UpdateWarningTriangleVisible();
        }

        /// <summary>
        /// The warning still updates, because the InputADirection setter calls
        /// UpdateWarningTriangleVisible itself.
        /// </summary>
        private void FeatNegLimA_ValueChanged(object sender, EventArgs args)
        {
            UpdateInputAInverted();
            UpdateInputADirection();
        }

        private void FeatNegLimANot_ValueChanged(object sender, EventArgs args)
        {
            UpdateInputAInverted();
            UpdateInputADirection();
        }

        private void FeatPosLimB_ValueChanged(object sender, EventArgs args)
        {
            UpdateInputBInverted();
            UpdateInputBDirection();
            UpdateWarningTriangleVisible();
        }

        private void FeatPosLimBNot_ValueChanged(object sender, EventArgs args)
        {
            UpdateInputBInverted();
            UpdateInputBDirection();
            UpdateWarningTriangleVisible();
        }

        private void FeatNegLimB_ValueChanged(object sender, EventArgs args)
        {
            UpdateInputBInverted();
            UpdateInputBDirection();
        }

        private void FeatNegLimBNot_ValueChanged(object sender, EventArgs args)
        {
            UpdateInputBInverted();
            UpdateInputBDirection();
        }

        private readonly IRelayCommand m_okCmd;
        private readonly IRelayCommand m_cancelCmd;

        private bool? m_dialogResult;

        /// <summary>
        /// Only the OK and Cancel commands set this; true after OK (even when nothing was saved),
        /// false after Cancel, null while the dialog is open.
        /// </summary>
        public bool? DialogResult
        {
            get => m_dialogResult;
            private set => SetProperty(ref m_dialogResult, value);
        }

        /// <summary>
        /// The positive-limit register adds the Ccw flag and the negative-limit register adds the
        /// Cw flag; with both false the result is the enum value zero, and with both true the two
        /// flags are OR-ed together.
        /// </summary>
        private static LimitSwitchDirection GetFeatureDirection(IFieldVM featurePos, IFieldVM featureNeg)
        {
            return (LimitSwitchDirection)((featurePos.ValueBool ? (int)LimitSwitchDirection.Ccw : 0) | (featureNeg.ValueBool ? (int)LimitSwitchDirection.Cw : 0));
        }

        /// <summary>
        /// The positive-limit output source is set when either input stops Ccw, and the negative
        /// one when either input stops Cw; both false if no input stops that way.
        /// </summary>
        private void UpdateOutSourceRegisters()
        {
            m_outSrcPosLim.ValueBool = InputADirection == LimitSwitchDirection.Ccw || InputBDirection == LimitSwitchDirection.Ccw;
            m_outSrcNegLim.ValueBool = InputADirection == LimitSwitchDirection.Cw || InputBDirection == LimitSwitchDirection.Cw;
        }

        /// <summary>
        /// Commits every shadow written by OkCommand, including the two output-source registers and
        /// the limit-switch mode.
        /// </summary>
        private void SaveChanges()
        {
             m_featPosLimA.CommitValue();
             m_featPosLimANot.CommitValue();
             m_featNegLimA.CommitValue();
             m_featNegLimANot.CommitValue();

             m_featPosLimB.CommitValue();
             m_featPosLimBNot.CommitValue();
             m_featNegLimB.CommitValue();
             m_featNegLimBNot.CommitValue();
             m_outSrcPosLim.CommitValue();
             m_outSrcNegLim.CommitValue();
             m_limitSwitchMode.CommitValue();
        }

        /// <summary>
        /// A missing direction is reported before polarity, so each enabled input adds at most one
        /// line. Example: A enabled with no direction and B disabled gives one line for A. Returns
        /// true when the message box was shown.
        /// </summary>
        private bool CheckForEmptyFields()
        {
            string message = string.Empty;

            if (InputAEnabled.ValueBool && InputADirection == LimitSwitchDirection.None)
            {
                message += string.Format(System.Globalization.CultureInfo.InvariantCulture, DIRECTION_WARNING, "A");
            }
            else if (InputAEnabled.ValueBool && !InputAInverted.HasValue)
            {
                message += string.Format(System.Globalization.CultureInfo.InvariantCulture, POLARITY_WARNING, "A");
            }

            if (InputBEnabled.ValueBool && InputBDirection == LimitSwitchDirection.None)
            {
                message += string.Format(System.Globalization.CultureInfo.InvariantCulture, DIRECTION_WARNING, "B");
            }
            else if (InputBEnabled.ValueBool && !InputBInverted.HasValue)
            {
                message += string.Format(System.Globalization.CultureInfo.InvariantCulture, POLARITY_WARNING, "B");
            }

            // A non-empty message means at least one enabled input is incomplete, and the caller
            // stops before writing anything.
            if(!string.IsNullOrWhiteSpace(message))
            {
                App.ShowMessageBox(new Syraren.Utilities.MvvmToolKit.MessageBoxParamGroup(message, "Choose Settings", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null after disposal so bindings stop offering the command.
        /// </summary>
        public IRelayCommand OkClick => m_disposed ? null : m_okCmd;

        /// <summary>
        /// When the access level is below Configurator nothing is written or committed, yet the
        /// dialog still closes with a true result.
        /// </summary>
        private void OkCommand()
        {
            if (Enabled)
            {
                if (CheckForEmptyFields())
                {
                    return;
                }

                // Input A
                if (InputAEnabled.ValueBool)
                {
                    LimitSwitchDirection direction = InputADirection;

                    // Safe to read .Value: CheckForEmptyFields has already rejected an enabled
                    // input whose polarity is null.
                    if (InputAInverted.Value) // Inverted
                    {
                        // Clearing the unused pair first means only one register pair per input
                        // can hold a direction after the write; for example, inverted with Ccw
                        // sets only the positive "Not" register.
                        m_featPosLimA.ValueBool = false;
                        m_featNegLimA.ValueBool = false;
                        m_featPosLimANot.ValueBool = direction == LimitSwitchDirection.Ccw;
                        m_featNegLimANot.ValueBool = direction == LimitSwitchDirection.Cw;
                    }
                    else
                    {
                         m_featPosLimANot.ValueBool = false;
                        m_featNegLimANot.ValueBool = false;
                        m_featPosLimA.ValueBool = direction == LimitSwitchDirection.Ccw;
                        m_featNegLimA.ValueBool = direction == LimitSwitchDirection.Cw;
                    }
                }
                else // Input A disabled
                {
                    // A disabled input has all four of its registers cleared, so it stops no
                    // motion in either direction.
                    m_featPosLimA.ValueBool = false;
                    m_featNegLimA.ValueBool = false;
                    m_featPosLimANot.ValueBool = false;
                    m_featNegLimANot.ValueBool = false;
                }

                // Input B
                if (InputBEnabled.ValueBool)
                {
                    LimitSwitchDirection direction = InputBDirection;

                    if (InputBInverted.Value) // Inverted
                    {
                        m_featPosLimB.ValueBool = false;
                        m_featNegLimB.ValueBool = false;
                        m_featPosLimBNot.ValueBool = direction == LimitSwitchDirection.Ccw;
                        m_featNegLimBNot.ValueBool = direction == LimitSwitchDirection.Cw;
                    }
                    else
                    {
                        m_featPosLimBNot.ValueBool = false;
                        m_featNegLimBNot.ValueBool = false;
                        m_featPosLimB.ValueBool = direction == LimitSwitchDirection.Ccw;
                        m_featNegLimB.ValueBool = direction == LimitSwitchDirection.Cw;
                    }
                }
                else // Input B disabled
                {
                    m_featPosLimB.ValueBool = false;
                    m_featNegLimB.ValueBool = false;
                    m_featPosLimBNot.ValueBool = false;
                    m_featNegLimBNot.ValueBool = false;
                }

                // Sets only the lowest bit of the limit-switch mode and keeps its other bits.
                m_limitSwitchMode.ValueUInt |= 1u;
                // Must run after the direction checks and before SaveChanges, so the output-source
                // shadows hold their new values when they are committed.
                UpdateOutSourceRegisters();
                SaveChanges();
            }

            // Reached also on the early exit when the access level is too low, but not when
            // CheckForEmptyFields returned true.
            DialogResult = true;
        }

        /// <summary>
        /// Like OkClick, yields null once the model is disposed.
        /// </summary>
        public IRelayCommand CancelClick => m_disposed ? null : m_cancelCmd;

        private const string SUMMARY_TEMPLATE = "When Input {0} turns {1} any {2} motion will be stopped. Further {2} motion commands will be rejected while Input {0} remains {1}.";

        /// <summary>
        /// Any direction other than Ccw is worded as "Clockwise"; the callers never pass None,
        /// because they clear the summary first.
        /// </summary>
        private static (string stopping, string direction) SummaryItems(bool inverted, LimitSwitchDirection direction)
        {
            string stopping = inverted ? "Off" : "On",
                   dir = direction == LimitSwitchDirection.Ccw ? "Counterclockwise" : "Clockwise";

            return (stopping, dir);
        }

        /// <summary>
        /// Needs both a direction and a polarity; if either is missing the summary is cleared to
        /// null.
        /// </summary>
        private void UpdateSummaryA()
        {
            if(InputADirection == LimitSwitchDirection.None || !InputAInverted.HasValue)
            {
                SummaryA = null;
                return;
            }

            var (stopping, dir) = SummaryItems(InputAInverted.Value, InputADirection);

            // For example, inverted with Ccw gives: "When Input A turns Off any Counterclockwise
            // motion will be stopped. Further Counterclockwise motion commands will be rejected
            // while Input A remains Off."
            SummaryA = string.Format(System.Globalization.CultureInfo.InvariantCulture, SUMMARY_TEMPLATE, "A", stopping, dir);
        }

        public string SummaryA
        {
            get => m_summaryA;
            set => SetProperty(ref m_summaryA, value);
        }
        private void UpdateSummaryB()
        {
            if (InputBDirection == LimitSwitchDirection.None || !InputBInverted.HasValue)
            {
                SummaryB = null;
                return;
            }

            var (stopping, dir) = SummaryItems(InputBInverted.Value, InputBDirection);

            // Same template as input A, with "B" as the input letter.
            SummaryB = string.Format(System.Globalization.CultureInfo.InvariantCulture, SUMMARY_TEMPLATE, "B", stopping, dir);
        }

        public string SummaryB
        {
            get => m_summaryB;
            set => SetProperty(ref m_summaryB, value);
        }

        /// <summary>
        /// Set once by Dispose(bool); the OK and Cancel command properties return null after this.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Unsubscribes every handler added in the constructor before disposing the fields that
        /// raise those events; a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
                    m_currentOpMode.ValueChanged.RemoveHandler(OpMode_ValueChanged);

                    m_featPosLimA.ValueChanged.RemoveHandler(FeatPosLimA_ValueChanged);
                    m_featPosLimANot.ValueChanged.RemoveHandler(FeatPosLimANot_ValueChanged);
                    m_featNegLimA.ValueChanged.RemoveHandler(FeatNegLimA_ValueChanged);
                    m_featNegLimANot.ValueChanged.RemoveHandler(FeatNegLimANot_ValueChanged);

                    m_featPosLimB.ValueChanged.RemoveHandler(FeatPosLimB_ValueChanged);
                    m_featPosLimBNot.ValueChanged.RemoveHandler(FeatPosLimBNot_ValueChanged);
                    m_featNegLimB.ValueChanged.RemoveHandler(FeatNegLimB_ValueChanged);
                    m_featNegLimBNot.ValueChanged.RemoveHandler(FeatNegLimBNot_ValueChanged);

                    m_featPosLimA.Dispose();
                    m_featPosLimANot.Dispose();
                    m_featNegLimA.Dispose();
                    m_featNegLimANot.Dispose();

                    m_featPosLimB.Dispose();
                    m_featPosLimBNot.Dispose();
                    m_featNegLimB.Dispose();
                    m_featNegLimBNot.Dispose();

                    m_outSrcPosLim.Dispose();
                    m_outSrcNegLim.Dispose();
                    m_limitSwitchMode.Dispose();

                    InputAEnabled.Dispose();
                    InputBEnabled.Dispose();
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// Suppresses finalization, because all cleanup has already run through Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
