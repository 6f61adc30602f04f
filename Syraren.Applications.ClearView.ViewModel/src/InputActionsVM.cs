/*
 * Backs a dialog that assigns actions to digital inputs A and B of one node and, when confirmed,
 * rewrites the related feature and output-source bits on that node. The constructor builds
 * parameter view models for whole feature registers and field view models for single bits. It then
 * subscribes handlers to field and access-level changes and calls each handler once, so the flags
 * the view binds to match the current values from the start. The OK command runs the limit-switch
 * and torque-limit checks, which show a warning and raise a weak event on failure, before
 * AdjustXPSFeats writes any bits. Dispose detaches every handler and disposes every view model,
 * and the advanced-only fields may be null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;


namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// The field and parameter view models are bound to the node passed at construction and are
    /// never replaced inside this class. Callers must call Dispose to detach the handlers this
    /// instance adds to the node's field and access-level events.
    /// </summary>
    public class InputActionsVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        #region Fields
        /// <summary>
        /// Access level of the node given to the constructor. UpdateWindowEnabled reads it, and its
        /// change event stays subscribed until Dispose.
        /// </summary>
        private readonly INodeAccessLevel m_accessLevel;
        #endregion
        #region Constructors
        /// <summary>
        /// Forwards the network tree's active node and the shared factory instances to the internal
        /// constructor. That constructor throws ArgumentNullException when the active node is null.
        /// </summary>
        public InputActionsVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance,
            FieldVMFactory.Instance) { }
        #endregion
        #region InputCapturePolarityDictionary

        /// <summary>
        /// Display text for the two capture polarity choices, keyed by the boolean value the
        /// capture field holds.
        /// </summary>
        public IReadOnlyDictionary<bool, string> InputCapturePolarityDictionary { get; } =
            new Dictionary<bool, string>
            {
                { false, "Turns Off" },
                { true, "Turns On" }
            };
        #endregion
        #region Initialization
        // Event for not properly setting up limit switches
        private readonly WeakEvent<EventArgs> m_limitSwitchNotSetup = new WeakEvent<EventArgs>();
        /// <summary>
        /// Raised by IsLimitSwitchSetup only after its warning box has been shown. A subscriber can
        /// use it to stop repeating the check on later OK clicks.
        /// </summary>
        public IWeakEvent<EventArgs> LimitSwitchNotSetup => m_limitSwitchNotSetup;

        // Event for not properly setting up Torque Limiting
        private readonly WeakEvent<EventArgs> m_torqueLimitingNotSetup = new WeakEvent<EventArgs>();
        // View subscribes to this to set a variable in the code behind that is used on validation and stops checking for initialization, if the user decides to ignore warning
        public IWeakEvent<EventArgs> TorqueLimitingNotSetup => m_torqueLimitingNotSetup;

        /// <summary>
        /// Constructor for internal use
        /// </summary>
        /// <param name="node"></param>
        /// <param name="paramVmFactory"></param>
        /// <param name="fieldVmFactory"></param>
        /// <exception cref="ArgumentNullException"></exception>
        internal InputActionsVM(INode node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory)
        {
            // Only the node is null-checked. The factories and the Item2 results of TryCreate are
            // used without checks.
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            m_accessLevel = node.NodeAccessLevel;

            // Determine if simple or advanced
            IsAdvanced = HelperFunctions.IsAdvanced(node.NodeID, node.NodeType);

            // Populate InputActions
            m_inputActions =
                paramVmFactory.TryCreate(node, ParameterKeys.InputActions, ParamNameFormat.DisplayLong).Item2;
            // Snapshot of the input-action parameter taken before the dialog can change it. The
            // cancel command writes this value back.
            m_inputActionsStartingValue = m_inputActions.Value;

            // Populate feats
            m_featNodeStop = paramVmFactory.TryCreate(node, ParameterKeys.XpsFeatNodeStop, ParamNameFormat.DisplayLong)
                .Item2;
            // Feature parameters for torque feedback, limits and trigger, read as whole values.
            // AdjustXPSFeats parses them as hexadecimal to decide whether an output source stays
            // on after single bits are cleared.
            m_featPosTrqFldbk = paramVmFactory.TryCreate(node, ParameterKeys.XpsFeatPosTorqueFoldback,
                ParamNameFormat.DisplayLong).Item2;
            m_featNegTrqFldbk = paramVmFactory.TryCreate(node, ParameterKeys.XpsFeatNegTorqueFoldback,
                ParamNameFormat.DisplayLong).Item2;
            m_featPosLim = paramVmFactory
                .TryCreate(node, ParameterKeys.XpsFeatInPosLimit, ParamNameFormat.DisplayLong).Item2;
            m_featNegLim = paramVmFactory
                .TryCreate(node, ParameterKeys.XpsFeatInNegLimit, ParamNameFormat.DisplayLong).Item2;
            m_featTrigger = paramVmFactory
                .TryCreate(node, ParameterKeys.XpsFeatTrigger, ParamNameFormat.DisplayLong).Item2;
            // When editing is disabled, OK closes with true and neither validates nor writes
            // anything. Otherwise any failed check returns early and leaves DialogResult
            // unchanged, so the dialog stays open for corrections. Bits are written only after
            // both checks pass.
            m_okCmd = new RelayCommandWrapper(() =>
            {
                if (Enabled)
                {
                    // verifying limits
                    if (!IsLimitSwitchSetup())
                    {
                        // The limit warning has already been shown, so the user can change
                        // settings and press OK again.
                        return;
                    }

                    // verifying torque limits
                    if (!IsTorqueLimitSetup())
                    {
                        // This check runs only after the limit check has passed, so one click
                        // shows at most one warning.
                        return;
                    }

                    // The writes finish before DialogResult is set, so the result reaches the view
                    // only after the node bits are updated.
                    AdjustXPSFeats();
                }

                DialogResult = true;
            });
            m_cancelCmd = new RelayCommandWrapper(() =>
            {
                // Every input-action check box is a field of this same peX_cfg_INPUTACT parameter,
                // so restoring its starting value discards those edits. Within this class, feature
                // bits are written only by AdjustXPSFeats, which cancel never calls.
                m_inputActions.Value = m_inputActionsStartingValue;
                DialogResult = false;
            });

            // Create Field VMs
            m_currentOpMode = fieldVmFactory.Create(node, ParameterKeys.ConfigApp, "Mode", "Operating Mode");
            // Two shadow fields on the hardware configuration parameter with different captions.
            // AdjustXPSFeats commits them, but only inside its advanced-node block.
            InputACapturePosition =
                fieldVmFactory.CreateShadow(node, ParameterKeys.ConfigHardware,
                    "Capture position when Input A...");
            InputBCapturePosition =
                fieldVmFactory.CreateShadow(node, ParameterKeys.ConfigHardware,
                    "Capture position when Input B...");

            // Limit Switch
            m_limitSwitchMode = fieldVmFactory.Create(node, ParameterKeys.ConfigApp, "LimitMode");
            // Output-source bits of the feature action output parameter, one per feature.
            // AdjustXPSFeats drives each from whether its feature is still in use.
            m_outSrcPosLim = fieldVmFactory.Create(node, ParameterKeys.OutputRegister, "PosLimitHit");
            m_outSrcNegLim = fieldVmFactory.Create(node, ParameterKeys.OutputRegister, "NegLimitHit");
            m_outSrcNodeStop = fieldVmFactory.Create(node, ParameterKeys.OutputRegister, "NodeStop");
            // Per-input bits of the positive and negative limit features, in plain and Not form.
            // IsLimitSwitchSetup needs at least one of the four bits for each input used as a
            // limit sensor. AdjustXPSFeats clears all four for an unused input.
            m_featPosLimInANot = fieldVmFactory.Create(node, ParameterKeys.XpsFeatInPosLimit, "Not Input A");
            m_featPosLimInA = fieldVmFactory.Create(node, ParameterKeys.XpsFeatInPosLimit, "Input A");
            m_featNegLimInANot = fieldVmFactory.Create(node, ParameterKeys.XpsFeatInNegLimit, "Not Input A");
            m_featNegLimInA = fieldVmFactory.Create(node, ParameterKeys.XpsFeatInNegLimit, "Input A");
            m_featPosLimInBNot = fieldVmFactory.Create(node, ParameterKeys.XpsFeatInPosLimit, "Not Input B");
            m_featPosLimInB = fieldVmFactory.Create(node, ParameterKeys.XpsFeatInPosLimit, "Input B");
            m_featNegLimInBNot = fieldVmFactory.Create(node, ParameterKeys.XpsFeatInNegLimit, "Not Input B");
            m_featNegLimInB = fieldVmFactory.Create(node, ParameterKeys.XpsFeatInNegLimit, "Input B");

            // NodeStop
            m_featNodeStopInANot = fieldVmFactory.Create(node, ParameterKeys.XpsFeatNodeStop, "Not Input A");
            // Node stop is wired only through the Not-input bits. AdjustXPSFeats sets each of them
            // to match whether its input is chosen as node stop.
            m_featNodeStopInBNot = fieldVmFactory.Create(node, ParameterKeys.XpsFeatNodeStop, "Not Input B");

            // These public check boxes are the ones the view binds to for configurable actions.
            // Each is a field of the input-action parameter whose starting value cancel restores.
            InputANodeStop = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input A as Node Stop");
            InputBNodeStop = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input B as Node Stop");

            // Torque Limiter
            InputATrqLim = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input A as Torque Limiter");
            InputBTrqLim = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input B as Torque Limiter");

            // Trigger
            InputATrigger = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input A as Trigger");
            InputBTrigger = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input B as Trigger");

            // Limit
            InputALimit = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input A as Limit Sensor");
            InputBLimit = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input B as Limit Sensor");

            // HomeSensor
            m_inputAHomeSensor = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input A as Home Sensor");
            // Home sensor, enable, timer reset and attention are never configured in this class.
            // They only feed the warning-triangle expressions in InputA_ValueChanged and
            // InputB_ValueChanged.
            m_inputBHomeSensor = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input B as Home Sensor");

            // Enable
            m_inputAEnable = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input A as Enable");
            m_inputBEnable = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input B as Enable");

            // Timer Reset
            m_inputATimerReset = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input A as Timer Reset");
            m_inputBTimerReset = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input B as Timer Reset");

            // Attention
            m_inputAAttention = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input A as Attention");
            m_inputBAttention = fieldVmFactory.Create(node, ParameterKeys.InputActions, "Input B as Attention");


            // Create these only for advanced nodes
            if (IsAdvanced)
            {
                // Positive Torque Feedback Field VMs (Includes Torque Limiter)
                m_outSrcPosTrqFldbk = fieldVmFactory.Create(node, ParameterKeys.OutputRegister, "StartPosTrqFldBk");
                // On non-advanced nodes these torque-feedback and trigger fields stay null.
                // IsTorqueLimitSetup, AdjustXPSFeats and Dispose all test for that.
                m_featPosTrqFldbkInA = fieldVmFactory.Create(node, ParameterKeys.XpsFeatPosTorqueFoldback, "Input A");
                m_featPosTrqFldbkInANot = fieldVmFactory.Create(node, ParameterKeys.XpsFeatPosTorqueFoldback, "Not Input A");
                m_featPosTrqFldbkInB = fieldVmFactory.Create(node, ParameterKeys.XpsFeatPosTorqueFoldback, "Input B");
                m_featPosTrqFldbkInBNot = fieldVmFactory.Create(node, ParameterKeys.XpsFeatPosTorqueFoldback, "Not Input B");


                // Negative Torque Feedback Field VMs (Includes Torque Limiter)
                m_outSrcNegTrqFldbk = fieldVmFactory.Create(node, ParameterKeys.OutputRegister, "StartNegTrqFldBk");
                m_featNegTrqFldbkInA = fieldVmFactory.Create(node, ParameterKeys.XpsFeatNegTorqueFoldback, "Input A");
                m_featNegTrqFldbkInANot = fieldVmFactory.Create(node, ParameterKeys.XpsFeatNegTorqueFoldback, "Not Input A");
                m_featNegTrqFldbkInB = fieldVmFactory.Create(node, ParameterKeys.XpsFeatNegTorqueFoldback, "Input B");
                m_featNegTrqFldbkInBNot = fieldVmFactory.Create(node, ParameterKeys.XpsFeatNegTorqueFoldback, "Not Input B");

                // Trigger Feature Field VMs
                m_outSrcTrig = fieldVmFactory.Create(node, ParameterKeys.OutputRegister, "Trigger");
                // The trigger uses only direct input bits; it has no Not variant.
                m_featTrigInA = fieldVmFactory.Create(node, ParameterKeys.XpsFeatTrigger, "Input A");
                m_featTrigInB = fieldVmFactory.Create(node, ParameterKeys.XpsFeatTrigger, "Input B");
            }


            // Determine whether Window Controls should be enabled
            m_accessLevel.AccessLevelChanged.AddHandler(UpdateWindowEnabled);
            // Enabled depends on both the access level and the operating mode, so this handler is
            // attached to both change events. The call that follows sets Enabled before the view
            // first reads it.
            m_currentOpMode.ValueChanged.AddHandler(UpdateWindowEnabled);
            UpdateWindowEnabled(this, EventArgs.Empty);

            // Setup various field event handlers
            m_currentOpMode.ValueChanged.AddHandler(CurrentOpMode_ValueChanged);
            // This first call sets InStepAndDirMode and InQuadMode from the mode the node reports
            // now.
            CurrentOpMode_ValueChanged(this, EventArgs.Empty);

            // Every field in the input A warning expression is subscribed, so the triangle updates
            // whichever check box changes. The call after the last subscription sets its starting
            // state.
            InputANodeStop.ValueChanged.AddHandler(InputA_ValueChanged);
            InputATrqLim.ValueChanged.AddHandler(InputA_ValueChanged);
            InputATrigger.ValueChanged.AddHandler(InputA_ValueChanged);
            InputALimit.ValueChanged.AddHandler(InputA_ValueChanged);
            m_inputAEnable.ValueChanged.AddHandler(InputA_ValueChanged);
            m_inputATimerReset.ValueChanged.AddHandler(InputA_ValueChanged);
            m_inputAAttention.ValueChanged.AddHandler(InputA_ValueChanged);
            m_inputAHomeSensor.ValueChanged.AddHandler(InputA_ValueChanged);
            InputA_ValueChanged(this, EventArgs.Empty);

            // Same wiring as input A, using the B fields and the B handler.
            InputBNodeStop.ValueChanged.AddHandler(InputB_ValueChanged);
            InputBTrqLim.ValueChanged.AddHandler(InputB_ValueChanged);
            InputBTrigger.ValueChanged.AddHandler(InputB_ValueChanged);
            InputBLimit.ValueChanged.AddHandler(InputB_ValueChanged);
            m_inputBEnable.ValueChanged.AddHandler(InputB_ValueChanged);
            m_inputBTimerReset.ValueChanged.AddHandler(InputB_ValueChanged);
            m_inputBAttention.ValueChanged.AddHandler(InputB_ValueChanged);
            m_inputBHomeSensor.ValueChanged.AddHandler(InputB_ValueChanged);
            InputB_ValueChanged(this, EventArgs.Empty);

            // Each setup-section flag combines inputs A and B, so its handler is attached to both
            // fields and called once up front.
            InputANodeStop.ValueChanged.AddHandler(IoNodeStop_ValueChanged);
            InputBNodeStop.ValueChanged.AddHandler(IoNodeStop_ValueChanged);
            IoNodeStop_ValueChanged(this, EventArgs.Empty);

            InputATrqLim.ValueChanged.AddHandler(IoTrqLim_ValueChanged);
            InputBTrqLim.ValueChanged.AddHandler(IoTrqLim_ValueChanged);
            IoTrqLim_ValueChanged(this, EventArgs.Empty);

            InputALimit.ValueChanged.AddHandler(IoLimit_ValueChanged);
            InputBLimit.ValueChanged.AddHandler(IoLimit_ValueChanged);
            IoLimit_ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds a new two-entry list on every read, so each caller gets its own instance.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>()
        {
            cliNodeIds.NODEID_CS,
            cliNodeIds.NODEID_CP
        };


        // Method to determine whether limit switches are setup, if not a general warning is delivered within the UI
        private bool IsLimitSwitchSetup()
        {
            // Starts as true; the branches are tested in order, and only the first match marks the
            // setup as incomplete.
            bool isSetup = true;

            // If there are no limit pins present Limit Switch Setup is not required. 
            // If there are limit pins, torque limitig and node stop will use an output to interface with the XPS
            // “Positive Limit Hit Output” and “Negative Limit Hit Output”
            if ((InputALimit.ValueBool || InputBLimit.ValueBool) &&
                !m_outSrcPosLim.ValueBool && !m_outSrcNegLim.ValueBool)
            {
                // Example: input A is a limit sensor while neither limit-hit output source is on.
                // This branch fires whatever the per-input limit bits hold.
                isSetup = false;
            }
            // Verify that both not input and input are set for both negative and positive limits if there are any input or output set to true
            else if ((InputALimit.ValueBool && !m_featPosLimInANot.ValueBool && !m_featPosLimInA.ValueBool &&
                                          !m_featNegLimInANot.ValueBool && !m_featNegLimInA.ValueBool))
            {
                // Reached when at least one output source is on but input A, chosen as a limit
                // sensor, has none of its four limit bits set. For example, PosLimitHit is on and
                // every A limit bit is off.
                isSetup = false;
            }
            else if (InputBLimit.ValueBool && !m_featPosLimInBNot.ValueBool && !m_featPosLimInB.ValueBool &&
                                               !m_featNegLimInBNot.ValueBool && !m_featNegLimInB.ValueBool)
            {
                // Same test for input B; it is evaluated only when the input A test did not match.
                isSetup = false;
            }
            else if (InputALimit.ValueBool && !InputBLimit.ValueBool &&
                                               m_outSrcPosLim.ValueBool && !m_featPosLimInANot.ValueBool &&
                                               !m_featPosLimInA.ValueBool &&
                                               m_outSrcNegLim.ValueBool && !m_featNegLimInANot.ValueBool &&
                                               !m_featNegLimInA.ValueBool)
            {
                // Case where only input A is a limit sensor, both output sources are on, and no A
                // limit bit is set.
                isSetup = false;
            }
            else if (InputBLimit.ValueBool && !InputALimit.ValueBool &&
                                               m_outSrcPosLim.ValueBool && !m_featPosLimInBNot.ValueBool &&
                                               !m_featPosLimInB.ValueBool &&
                                               m_outSrcNegLim.ValueBool && !m_featNegLimInBNot.ValueBool &&
                                               !m_featNegLimInB.ValueBool)
            {
                // Case where only input B is a limit sensor, both output sources are on, and no B
                // limit bit is set.
                isSetup = false;
            }

            if (!isSetup)
            {
                // The modal box is shown from inside the OK command, and the weak event is raised
                // only after the box returns.
                App.ShowMessageBox(new MessageBoxParamGroup(
                    "Limit Switch settings have not been initialized. \nPlease choose your settings now.",
                    "Please choose your settings now",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK));

                // Tell the view that we don't check for init again anymore (if Limit is setup we don't want to inturrupt the user
                m_limitSwitchNotSetup?.Invoke(this, new RoutedEventArgs());
            }

            // A false result makes the OK command return without writing bits or closing.
            return isSetup;
        }

        // Method to determine whether torque limiting is setup, if not a general warning is delivered within the UI
        private bool IsTorqueLimitSetup()
        {
            bool isSetup = true;

            // Torque feedback feats are only present on advanced nodes
            if (m_outSrcPosTrqFldbk == null || m_outSrcNegTrqFldbk == null || m_featPosTrqFldbkInANot == null ||
                m_featPosTrqFldbkInA == null || m_featNegTrqFldbkInANot == null || m_featNegTrqFldbkInA == null ||
                m_featPosTrqFldbkInBNot == null || m_featPosTrqFldbkInB == null || m_featNegTrqFldbkInBNot == null ||
                m_featNegTrqFldbkInB == null)
            {
                // Non-advanced nodes have no torque-feedback fields, so the method returns true
                // without a warning. Torque settings then never block OK on such nodes.
                isSetup = true; // if any of the feats are null, then we can't configure it
            }
            else
            {

                // If there are no torque limit IO, Torque Limit Setup is not required. 
                // If there are torque limit IO, torque limitig and node stop will use an output to interface with the XPS
                // “Start Positive Trq. Fnbk. Output” and “Start Negative Trq. Fnbk Output”
                if ((InputATrqLim.ValueBool || InputBTrqLim.ValueBool) &&
                    !m_outSrcPosTrqFldbk.ValueBool && !m_outSrcNegTrqFldbk.ValueBool)
                {
                    // Example: input B is set as torque limiter while both start-feedback output
                    // sources are off, so this branch fires.
                    isSetup = false;
                }
                // Verify that both not input and input are set for both negative and positive limits if there are any input or output set to true
                else if ((InputATrqLim.ValueBool &&
                     !m_featPosTrqFldbkInANot.ValueBool && !m_featPosTrqFldbkInA.ValueBool &&
                     !m_featNegTrqFldbkInANot.ValueBool && !m_featNegTrqFldbkInA.ValueBool))
                {
                    // Input A is a torque limiter but has none of its four feedback bits set:
                    // positive or negative, in plain or Not form.
                    isSetup = false;
                }
                else if (InputBTrqLim.ValueBool && !m_featPosTrqFldbkInBNot.ValueBool && !m_featPosTrqFldbkInB.ValueBool &&
                         !m_featNegTrqFldbkInBNot.ValueBool && !m_featNegTrqFldbkInB.ValueBool)
                {
                    // Same test for input B, reached only when the input A test did not match.
                    isSetup = false;
                }
                else if (InputATrqLim.ValueBool && !InputBTrqLim.ValueBool &&
                         m_outSrcPosTrqFldbk.ValueBool && !m_featPosTrqFldbkInANot.ValueBool &&
                         !m_featPosTrqFldbkInA.ValueBool &&
                         m_outSrcNegTrqFldbk.ValueBool && !m_featNegTrqFldbkInANot.ValueBool &&
                         !m_featNegTrqFldbkInA.ValueBool)
                {
                    // Case where only input A is a torque limiter, both start-feedback sources are
                    // on, and no A feedback bit is set.
                    isSetup = false;
                }
                else if (InputBTrqLim.ValueBool && !InputATrqLim.ValueBool &&
                         m_outSrcPosTrqFldbk.ValueBool && !m_featPosTrqFldbkInBNot.ValueBool &&
                         !m_featPosTrqFldbkInB.ValueBool &&
                         m_outSrcNegTrqFldbk.ValueBool && !m_featNegTrqFldbkInBNot.ValueBool &&
                         !m_featNegTrqFldbkInB.ValueBool)
                {
                    // Case where only input B is a torque limiter, both start-feedback sources are
                    // on, and no B feedback bit is set.
                    isSetup = false;
                }
            }

            if (!isSetup)
            {
                // Shown only after a branch above has cleared isSetup. The torque event is raised
                // once the box is dismissed.
                App.ShowMessageBox(new MessageBoxParamGroup(
                    "Torque Limiting settings have not been initialized. \nPlease choose your settings now.",
                    "Please choose your settings now",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK));

                // Tell the view that we don't check for init again anymore (if Limit is setup we don't want to inturrupt the user
                m_torqueLimitingNotSetup?.Invoke(this, new RoutedEventArgs());
            }

            // A false result stops the OK command before AdjustXPSFeats runs.
            return isSetup;
        }

        /*When the user hits the OK button, we decide which XPS features need to be turned on and which
         feature inputs need to be turned off, based on the selected input actions.*/

        private void AdjustXPSFeats()
        {
            // Adjust Not/Not on limits if IO isn't being used
            bool inputALimitSelected;
            // Both limit selections are read only after the node-stop, trigger and torque steps,
            // just before the limit bits are written.
            bool inputBLimitSelected;

            // Adjust NodeStop
            if (InputANodeStop.ValueBool || InputBNodeStop.ValueBool)
            {
                // With node stop chosen, the output source is forced on and each Not-input bit
                // follows its check box. For example, A chosen and B not gives InANot true and
                // InBNot false.
                bool inputANodeStop = InputANodeStop.ValueBool;
                bool inputBNodeStop = InputBNodeStop.ValueBool;
                m_outSrcNodeStop.ValueBool = true; // any time node stop is present, we need to set the output
                m_featNodeStopInANot.ValueBool = inputANodeStop;
                m_featNodeStopInBNot.ValueBool = inputBNodeStop;
            }
            else
            {
                // if node stop is not checked and value is 0 the output src should be set to false
                // Need to turn off stop and the limit that was used
                m_featNodeStopInANot.ValueBool = false;
                // Both node-stop bits are cleared before the node-stop parameter is read below.
                m_featNodeStopInBNot.ValueBool = false;
                // The parameter text is parsed as base 16, and the output source is cleared only
                // when the value is zero. A value such as "4" leaves the source as it was. Text
                // that is not valid hexadecimal makes Convert.ToInt32 throw FormatException.
                if (Convert.ToInt32(m_featNodeStop.Value, 16) == 0)
                {
                    m_outSrcNodeStop.ValueBool = false;
                }
            }

            // Only advanced nodes need to be setup here
            if (IsAdvanced && m_outSrcTrig != null && m_featTrigInA != null && m_featTrigInB != null &&
                m_featNegTrqFldbkInA != null && m_featNegTrqFldbkInANot != null &&
                m_featPosTrqFldbkInANot != null && m_featPosTrqFldbkInA != null &&
                m_featNegTrqFldbkInBNot != null && m_featNegTrqFldbkInB != null &&
                m_featPosTrqFldbkInBNot != null && m_featPosTrqFldbkInB != null &&
                m_outSrcPosTrqFldbk != null && m_outSrcNegTrqFldbk != null)
            {
                // Adjust Trigger
                if (InputATrigger.ValueBool || InputBTrigger.ValueBool)
                {
                    // Trigger follows the node-stop pattern: the output source is forced on and
                    // each direct bit follows its check box.
                    bool inputATrigger = InputATrigger.ValueBool;
                    bool inputBTrigger = InputBTrigger.ValueBool;
                    m_outSrcTrig.ValueBool = true;
                    m_featTrigInA.ValueBool = inputATrigger;
                    m_featTrigInB.ValueBool = inputBTrigger;
                }
                else
                {
                    m_featTrigInA.ValueBool = false;
                    m_featTrigInB.ValueBool = false;
                    // As with node stop, the trigger output source is cleared only when the parsed
                    // trigger parameter is zero.
                    if (Convert.ToInt32(m_featTrigger.Value, 16) == 0)
                    {
                        m_outSrcTrig.ValueBool = false;
                    }
                }

                // An input that is not a torque limiter has all four of its feedback bits cleared,
                // before the feature values are read below.
                if (!InputATrqLim.ValueBool)
                {
                    m_featNegTrqFldbkInANot.ValueBool = false;
                    m_featNegTrqFldbkInA.ValueBool = false;
                    m_featPosTrqFldbkInANot.ValueBool = false;
                    m_featPosTrqFldbkInA.ValueBool = false;
                }

                if (!InputBTrqLim.ValueBool)
                {
                    m_featNegTrqFldbkInBNot.ValueBool = false;
                    m_featNegTrqFldbkInB.ValueBool = false;
                    m_featPosTrqFldbkInBNot.ValueBool = false;
                    m_featPosTrqFldbkInB.ValueBool = false;
                }

                // Adjust Torque Limiter
                int startPosFldbk = Convert.ToInt32(m_featPosTrqFldbk.Value, 16);
                // Each start-feedback source follows whether its parsed parameter is non-zero: "0"
                // turns it off, while "10" parses to 16 and turns it on. Unlike the node-stop and
                // trigger sources, this step can turn a source on as well as off.
                int startNegFldbk = Convert.ToInt32(m_featNegTrqFldbk.Value, 16);
                m_outSrcPosTrqFldbk.ValueBool = startPosFldbk != 0;
                m_outSrcNegTrqFldbk.ValueBool = startNegFldbk != 0;

                // Commit capture position
                InputACapturePosition.CommitValue();
                // Capture-position edits are committed only inside this advanced-node block.
                InputBCapturePosition.CommitValue();
            }

            // Adjust Limit Switch
            inputALimitSelected = InputALimit.ValueBool;
            inputBLimitSelected = InputBLimit.ValueBool;
            // An input that is not a limit sensor has all four of its limit bits cleared.
            if (!inputALimitSelected)
            {
                m_featNegLimInANot.ValueBool = false;
                m_featNegLimInA.ValueBool = false;
                m_featPosLimInANot.ValueBool = false;
                m_featPosLimInA.ValueBool = false;
            }

            if (!inputBLimitSelected)
            {
                m_featNegLimInBNot.ValueBool = false;
                m_featNegLimInB.ValueBool = false;
                m_featPosLimInBNot.ValueBool = false;
                m_featPosLimInB.ValueBool = false;
            }

            // The limit sources are set from the parsed limit parameters after the clearing above.
            // A source turns off when its parameter is zero and on when it is non-zero, on every
            // node type.
            int negLimFeatVal = Convert.ToInt32(m_featNegLim.Value, 16);
            int posLimFeatVal = Convert.ToInt32(m_featPosLim.Value, 16);
            m_outSrcNegLim.ValueBool = negLimFeatVal != 0;
            m_outSrcPosLim.ValueBool = posLimFeatVal != 0;

            // if we are adjusting limit switches and they are turned off when they weren't before then we need to turn off limit mode if it was selected
            if (!inputALimitSelected && !inputBLimitSelected)
            {
                // Keeps only the bits of the limit mode field that are in mask 6u and clears the
                // rest; for example, 7 becomes 6 and 1 becomes 0. This runs every time neither
                // input is selected as a limit sensor.
                m_limitSwitchMode.ValueUInt &= 6u;

            }

        }
        #endregion
        #region Properties
        /// <summary>
        /// Both commands return null after Dispose, so a view that binds again gets no command to
        /// execute.
        /// </summary>
        public IRelayCommand OkClick => m_disposed ? null : m_okCmd;
        public IRelayCommand CancelClick => m_disposed ? null : m_cancelCmd;
        private readonly IRelayCommand m_okCmd;
        private readonly IRelayCommand m_cancelCmd;

        /// <summary>
        /// Enabled needs an access level of Operator or higher and an operating mode equal to
        /// SoftwareCommand. A null mode field makes the lifted comparison false, so Enabled is
        /// false then.
        /// </summary>
        private void UpdateWindowEnabled(object s, EventArgs e) =>
            Enabled = (m_accessLevel.Current >= cliNodeAccessLevel.READ_ONLY &&
                       m_currentOpMode?.ValueUInt == (uint)OperatingMode.SoftwareCommand);

        /// Indicates whether the user is allowed to edit data in this window.
        /// <see cref="UpdateWindowEnabled"/>
        public bool Enabled
        {
            get => m_enabled;
            // SetProperty raises PropertyChanged only when the new value differs from the stored
            // one.
            private set => SetProperty(ref m_enabled, value);
        }

        // Determines advanced vs non-advanced
        public bool IsAdvanced { get; }

        /// <summary>
        /// Runs on every operating-mode change and once from the constructor.
        /// </summary>
        private void CurrentOpMode_ValueChanged(object sender, EventArgs e)
        {
            // Determine whether to show controls when using Step/Dir, or Quad mode
            if (m_currentOpMode == null)
            {
                InStepAndDirMode = false;
                InQuadMode = false;
                return;
            }

            // UI error screen will know show error because certain features of MultiLine cannot operate with specific operating modes
            OperatingMode operatingMode = (OperatingMode)m_currentOpMode.ValueUInt;
            // Each flag is true only for its own mode, so any other mode value clears both.
            InStepAndDirMode = operatingMode == OperatingMode.StepAndDirection;
            InQuadMode = operatingMode == OperatingMode.QuadratureAB;
        }

        /// <summary>
        /// Indicates whether Step or Direction is currently selected as the input source	
        /// </summary>
        public bool InStepAndDirMode
        {
            get => m_inStepAndDirMode;
            private set => SetProperty(ref m_inStepAndDirMode, value);
        }

        /// <summary>
        /// Indicates whether Quadrature A or B is currently selected as the input source
        /// </summary>
        public bool InQuadMode
        {
            get => m_inQuadMode;
            private set => SetProperty(ref m_inQuadMode, value);
        }

        /// <summary>
        /// True while either input is chosen as node stop. For example, A off and B on gives true,
        /// and both off gives false.
        /// </summary>
        private void IoNodeStop_ValueChanged(object sender, EventArgs e)
                                    => NodeStopSetupEnabled = InputANodeStop.ValueBool || InputBNodeStop.ValueBool;

        public bool NodeStopSetupEnabled
        {
            get => m_nodeStopSetupEnabled;
            private set => SetProperty(ref m_nodeStopSetupEnabled, value);
        }

        /// <summary>
        /// True while either input is chosen as torque limiter; it is recomputed when either check
        /// box changes.
        /// </summary>
        private void IoTrqLim_ValueChanged(object sender, EventArgs e)
            => TorqueLimitSetupEnabled = InputATrqLim.ValueBool || InputBTrqLim.ValueBool;

        public bool TorqueLimitSetupEnabled
        {
            get => m_torqueLimitSetupEnabled;
            private set => SetProperty(ref m_torqueLimitSetupEnabled, value);
        }

        /// <summary>
        /// True while either input is chosen as limit sensor; it is recomputed when either check
        /// box changes.
        /// </summary>
        private void IoLimit_ValueChanged(object sender, EventArgs e)
                                            => LimitSwitchSetupEnabled = InputALimit.ValueBool || InputBLimit.ValueBool;

        public bool LimitSwitchSetupEnabled
        {
            get => m_limitSwitchSetupEnabled;
            private set => SetProperty(ref m_limitSwitchSetupEnabled, value);
        }

        /// <summary>
        /// True only when input A has at least one configurable action and at least one of the
        /// other four actions. For example, Trigger with Enable gives true, while Trigger alone or
        /// Enable alone gives false.
        /// </summary>
        private void InputA_ValueChanged(object sender, EventArgs e)
        {
            // Determine whether to show warning on in Params if they didn't just use Input A
            ShowWarningTriangleA = (InputANodeStop.ValueBool || InputATrqLim.ValueBool 
                                        || InputATrigger.ValueBool || InputALimit.ValueBool) 
                                   && (m_inputAEnable.ValueBool || m_inputATimerReset.ValueBool || m_inputAAttention.ValueBool || m_inputAHomeSensor.ValueBool );
        }
        public bool ShowWarningTriangleA
        {
            get => m_showWarningTriangleA;
            private set => SetProperty(ref m_showWarningTriangleA, value);
        }

        /// <summary>
        /// Mirrors the input A rule. For example, Limit with Home Sensor gives true, while Limit
        /// with Torque Limiter gives false.
        /// </summary>
        private void InputB_ValueChanged(object sender, EventArgs e)
        {
            // Determine whether to show warning on in Params if they didn't just use Input B
            ShowWarningTriangleB = (InputBNodeStop.ValueBool || InputBTrqLim.ValueBool
                                                             || InputBTrigger.ValueBool || InputBLimit.ValueBool)
                                    && (m_inputBEnable.ValueBool || m_inputBTimerReset.ValueBool 
                                    || m_inputBAttention.ValueBool || m_inputBHomeSensor.ValueBool);
        }
        public bool ShowWarningTriangleB
        {
            get => m_showWarningTriangleB;
            private set => SetProperty(ref m_showWarningTriangleB, value);
        }

        /// Field + captions
        public IFieldShadowVM InputACapturePosition { get; }
        public IFieldShadowVM InputBCapturePosition { get; }

        /// <summary>
        /// Null until a command runs. OK sets true after both checks pass or when editing is
        /// disabled, and cancel sets false.
        /// </summary>
        public bool? DialogResult
        {
            get => m_dialogResult;
            private set => SetProperty(ref m_dialogResult, value);
        }

        public IFieldVM InputANodeStop { get; }
        public IFieldVM InputBNodeStop { get; }

        // Torque Limiter
        public IFieldVM InputATrqLim { get; }
        public IFieldVM InputBTrqLim { get; }

        // Trigger
        public IFieldVM InputATrigger { get; }
        public IFieldVM InputBTrigger { get; }

        // Limit
        public IFieldVM InputALimit { get; }
        public IFieldVM InputBLimit { get; }


        #endregion
        #region Fields
        /// <summary>
        /// Captured once in the constructor and written back only by the cancel command.
        /// </summary>
        private readonly string m_inputActionsStartingValue;
        private readonly IParameterVM m_inputActions;
        /// <summary>
        /// Whole feature parameters, parsed as hexadecimal in AdjustXPSFeats to decide whether
        /// output sources stay on.
        /// </summary>
        private readonly IParameterVM m_featNodeStop;
        private readonly IParameterVM m_featPosTrqFldbk;
        private readonly IParameterVM m_featNegTrqFldbk;
        private readonly IParameterVM m_featPosLim;
        private readonly IParameterVM m_featNegLim;
        private readonly IParameterVM m_featTrigger;
        private readonly IFieldVM m_currentOpMode;
        /// <summary>
        /// Created on the same operating-mode parameter as m_currentOpMode. AdjustXPSFeats masks it
        /// when neither input is a limit sensor.
        /// </summary>
        private readonly IFieldVM m_limitSwitchMode;
        private readonly IFieldVM m_outSrcPosLim, m_outSrcNegLim, m_outSrcNodeStop;
        private readonly IFieldVM m_featPosLimInANot, m_featPosLimInA, m_featNegLimInANot, m_featNegLimInA;
        private readonly IFieldVM m_featPosLimInBNot, m_featPosLimInB, m_featNegLimInBNot, m_featNegLimInB;
        private readonly IFieldVM m_featNodeStopInANot, m_featNodeStopInBNot;
        private readonly IFieldVM m_inputAHomeSensor, m_inputBHomeSensor;
        private readonly IFieldVM m_inputAEnable, m_inputBEnable;
        private readonly IFieldVM m_inputATimerReset, m_inputBTimerReset;
        private readonly IFieldVM m_inputAAttention, m_inputBAttention;

        // Only make if Advanced
        private readonly IFieldVM m_outSrcPosTrqFldbk;
        /// <summary>
        /// Null on non-advanced nodes, so every use either checks for null or sits inside a
        /// null-checked block.
        /// </summary>
        private readonly IFieldVM m_featPosTrqFldbkInA, m_featPosTrqFldbkInANot;
        private readonly IFieldVM m_featPosTrqFldbkInB, m_featPosTrqFldbkInBNot;
        private readonly IFieldVM m_outSrcNegTrqFldbk;
        private readonly IFieldVM m_featNegTrqFldbkInA, m_featNegTrqFldbkInANot;
        private readonly IFieldVM m_featNegTrqFldbkInB, m_featNegTrqFldbkInBNot;

        // Only make if Advanced
        private readonly IFieldVM m_outSrcTrig;
        /// <summary>
        /// Trigger fields exist only on advanced nodes, and AdjustXPSFeats touches them only after
        /// checking them for null.
        /// </summary>
        private readonly IFieldVM m_featTrigInA, m_featTrigInB;

        /// <summary>
        /// Backing fields for the bindable properties, always written through SetProperty so change
        /// notifications are raised.
        /// </summary>
        private bool m_enabled;
        private bool m_inStepAndDirMode;
        private bool m_inQuadMode;
        private bool m_nodeStopSetupEnabled;
        private bool m_torqueLimitSetupEnabled;
        private bool m_limitSwitchSetupEnabled;
        private bool m_showWarningTriangleA;
        private bool m_showWarningTriangleB;
        private bool? m_dialogResult;
        #endregion
        #region IDisposable
        /// <summary>
        /// Set by the first Dispose call, so later calls do nothing and the command properties
        /// return null.
        /// </summary>
        private bool m_disposed;

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Cleanup windows event handlers
                    m_accessLevel.AccessLevelChanged.RemoveHandler(UpdateWindowEnabled);
                    // Handlers are detached before the field view models they were attached to are
                    // disposed further down.
                    m_currentOpMode.ValueChanged.RemoveHandler(UpdateWindowEnabled);
                    m_currentOpMode.ValueChanged.RemoveHandler(CurrentOpMode_ValueChanged);
                    InputANodeStop.ValueChanged.RemoveHandler(InputA_ValueChanged);
                    InputATrqLim.ValueChanged.RemoveHandler(InputA_ValueChanged);
                    InputATrigger.ValueChanged.RemoveHandler(InputA_ValueChanged);
                    InputALimit.ValueChanged.RemoveHandler(InputA_ValueChanged);
                    m_inputAEnable.ValueChanged.RemoveHandler(InputA_ValueChanged);
                    m_inputATimerReset.ValueChanged.RemoveHandler(InputA_ValueChanged);
                    m_inputAAttention.ValueChanged.RemoveHandler(InputA_ValueChanged);
                    m_inputAHomeSensor.ValueChanged.RemoveHandler(InputA_ValueChanged);
                    InputBNodeStop.ValueChanged.RemoveHandler(InputB_ValueChanged);
                    InputBTrqLim.ValueChanged.RemoveHandler(InputB_ValueChanged);
                    InputBTrigger.ValueChanged.RemoveHandler(InputB_ValueChanged);
                    InputBLimit.ValueChanged.RemoveHandler(InputB_ValueChanged);
                    m_inputBEnable.ValueChanged.RemoveHandler(InputB_ValueChanged);
                    m_inputBTimerReset.ValueChanged.RemoveHandler(InputB_ValueChanged);
                    m_inputBAttention.ValueChanged.RemoveHandler(InputB_ValueChanged);
                    m_inputBHomeSensor.ValueChanged.RemoveHandler(InputB_ValueChanged);
                    
                    InputANodeStop.ValueChanged.RemoveHandler(IoNodeStop_ValueChanged);
                    InputBNodeStop.ValueChanged.RemoveHandler(IoNodeStop_ValueChanged);
                    InputATrqLim.ValueChanged.RemoveHandler(IoTrqLim_ValueChanged);
                    InputBTrqLim.ValueChanged.RemoveHandler(IoTrqLim_ValueChanged);
                    InputALimit.ValueChanged.RemoveHandler(IoLimit_ValueChanged);
                    InputBLimit.ValueChanged.RemoveHandler(IoLimit_ValueChanged);

                    // Cleanup parameter and field view-models
                    m_inputActions.Dispose();
                    m_featNodeStop.Dispose();
                    m_featPosTrqFldbk.Dispose();
                    m_featNegTrqFldbk.Dispose();
                    m_featPosLim.Dispose();
                    m_featNegLim.Dispose();
                    m_featTrigger.Dispose();
                    m_currentOpMode.Dispose();
                    m_limitSwitchMode.Dispose();
                    m_outSrcPosLim.Dispose();
                    m_outSrcNegLim.Dispose();
                    m_outSrcNodeStop.Dispose();
                    m_featPosLimInANot.Dispose();
                    m_featPosLimInA.Dispose();
                    m_featNegLimInANot.Dispose();
                    m_featNegLimInA.Dispose();
                    m_featPosLimInBNot.Dispose();
                    m_featPosLimInB.Dispose();
                    m_featNegLimInBNot.Dispose();
                    m_featNegLimInB.Dispose();
                    m_featNodeStopInANot.Dispose();
                    m_featNodeStopInBNot.Dispose();
                    m_inputAHomeSensor.Dispose();
                    m_inputBHomeSensor.Dispose();
                    m_inputAEnable.Dispose();
                    m_inputBEnable.Dispose();
                    m_inputATimerReset.Dispose();
                    m_inputBTimerReset.Dispose();
                    m_inputAAttention.Dispose();
                    m_inputBAttention.Dispose();
                    
                    // These use null-conditional calls because the fields exist only on advanced
                    // nodes.
                    m_outSrcPosTrqFldbk?.Dispose();
                    m_featPosTrqFldbkInA?.Dispose();
                    m_featPosTrqFldbkInANot?.Dispose();
                    m_featPosTrqFldbkInB?.Dispose();
                    m_featPosTrqFldbkInBNot?.Dispose();
                    m_outSrcNegTrqFldbk?.Dispose();
                    m_featNegTrqFldbkInA?.Dispose();
                    m_featNegTrqFldbkInANot?.Dispose();
                    m_featNegTrqFldbkInB?.Dispose();
                    m_featNegTrqFldbkInBNot?.Dispose();

                    m_outSrcTrig?.Dispose();
                    m_featTrigInA?.Dispose();
                    m_featTrigInB?.Dispose();

                    InputACapturePosition.Dispose();
                    InputBCapturePosition.Dispose();

                    InputANodeStop.Dispose();
                    InputBNodeStop.Dispose();
                    InputATrqLim.Dispose();
                    InputBTrqLim.Dispose();
                    InputATrigger.Dispose();
                    InputBTrigger.Dispose();
                    InputALimit.Dispose();
                    InputBLimit.Dispose();

                    // The weak events are disposed last, after all handlers have been detached and
                    // all view models disposed.
                    m_limitSwitchNotSetup.Dispose();
                    m_torqueLimitingNotSetup.Dispose();
                }
                // Marked as disposed whether or not disposing is true.
                m_disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize follows the standard dispose pattern, so a derived type that adds a
            // finalizer does not run it after Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
