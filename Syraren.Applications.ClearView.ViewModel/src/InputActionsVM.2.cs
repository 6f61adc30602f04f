/*
 * Backs a dialog that lets a user assign the two digital inputs, A and B, of the active node to
 * actions such as node stop, torque limiting, trigger and limit sensing. On OK it writes matching
 * feature and output-source bits to the node. The internal constructor builds register-level
 * parameter view models and bit-level field view models from two injected factories. It then
 * attaches handlers that keep Enabled, the mode flags, the per-input warning triangles and the
 * three setup-form flags current. The OK command checks limit-switch and torque-limit setup,
 * raises a weak event when either is incomplete, and otherwise calls AdjustXPSFeats before setting
 * DialogResult. Cancel writes back the Input Actions value captured at construction, and Dispose
 * removes every handler and disposes what the constructor created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;

using sFndCLIWrapper;

using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Every view model is created against the node passed at construction and kept in readonly
    /// fields, so an instance stays bound to that one node until it is disposed.
    /// </summary>
    public class InputActionsVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Used by the view: binds to whichever node is active in the network tree when the
        /// instance is created, and uses the shared factory singletons; the internal overload below
        /// accepts other node and factory instances.
        /// </summary>
        public InputActionsVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance) { }

        /// <summary>
        /// Maps a capture polarity flag to its display text, false to "Turns Off" and true to
        /// "Turns On"; each instance builds the same two entries.
        /// </summary>
        public IReadOnlyDictionary<bool, string> InputCapturePolarityDictionary { get; } =
            new Dictionary<bool, string>
            {
                { false, "Turns Off" },
                { true, "Turns On" },
            };

        /// <summary>
        /// Raised by the OK command when IsLimitSwitchSetup finds the limit-switch bits incomplete,
        /// after its warning message box; the sender is this view model and the arguments are a
        /// RoutedEventArgs.
        /// </summary>
        public IWeakEvent<EventArgs> LimitSwitchNotSetup => m_limitSwitchNotSetup;
        private readonly        WeakEvent<EventArgs> m_limitSwitchNotSetup = new WeakEvent<EventArgs>();

        /// <summary>
        /// Raised by the OK command when IsTorqueLimitSetup finds the torque-limiting bits
        /// incomplete, after its warning message box; it is never raised when the advanced-only
        /// fields are missing, because that check passes early.
        /// </summary>
        public IWeakEvent<EventArgs> TorqueLimitingNotSetup => m_torqueLimitingNotSetup;
        private readonly        WeakEvent<EventArgs> m_torqueLimitingNotSetup = new WeakEvent<EventArgs>();

        /// <summary>
        /// Only the node is null-checked; both factories are used at once, so a null factory fails
        /// on the first TryCreate or Create call.
        /// </summary>
        internal InputActionsVM(INode node, IParamVMFactory paramViewModelFactory, IFieldVMFactory fieldViewModelFactory)
        {
            // ReSharper disable once JoinNullCheckWithUsage
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            m_node = node;

            // Kept so its AccessLevelChanged event can drive Enabled and so the handler can be
            // removed again in Dispose.
            m_nodeAccessLevel = node.NodeAccessLevel;

            // order does matter for these
            // Input Actions parameter (alt)
            m_inputActions = paramViewModelFactory.TryCreate(node, ParameterKeys.kInputActions, ParamNameFormatEnum.Long).Item2;
            // Only Item2 of the TryCreate result is kept. The string value read here is the
            // snapshot that the Cancel command writes back to the register.
            m_inputActionsStartingValue = m_inputActions.Value;

            // Register-level view models for the stop, torque feedback, limit and trigger feature
            // registers; AdjustXPSFeats parses their Value as hexadecimal text to tell whether any
            // bit in a whole register is set.
            m_featNodeStop = paramViewModelFactory.TryCreate(node, ParameterKeys.kStopIn, ParamNameFormatEnum.Long).Item2;

            m_featPosTrqFldbk = paramViewModelFactory.TryCreate(node, ParameterKeys.kStartPosTrqFldBk, ParamNameFormatEnum.Long).Item2;

            m_featNegTrqFldbk = paramViewModelFactory.TryCreate(node, ParameterKeys.kStartNegTrqFldBk, ParamNameFormatEnum.Long).Item2;          

            m_featPosLim = paramViewModelFactory.TryCreate(node, ParameterKeys.kLimitPosIn, ParamNameFormatEnum.Long).Item2;
            
            m_featNegLim = paramViewModelFactory.TryCreate(node, ParameterKeys.kLimitNegIn, ParamNameFormatEnum.Long).Item2;
                       
            m_featTrigger = paramViewModelFactory.TryCreate(node, ParameterKeys.kInputTrigIn, ParamNameFormatEnum.Long).Item2;
                      
            // When the dialog is not Enabled, both checks and all writes are skipped and the
            // dialog closes with a true result. A failed check returns before DialogResult is set,
            // so the dialog stays open while the raised event lets the view show a setup form.
            m_okCmd = new RelayCommand(() =>
            {
                if(Enabled)
                {
                    // Checks stop at the first failure, so when both setups are incomplete only
                    // the limit-switch message is shown and only LimitSwitchNotSetup is raised.
                    if (!IsLimitSwitchSetup())
                        return;

                    if (!IsTorqueLimitSetup())
                        return;

                    // Runs only after both checks pass, so no feature or output bit is written
                    // while the user is being sent to a setup form.
                    AdjustXPSFeats();
                }
                DialogResult = true;
            });

            // Only the Input Actions register is written back; the other feature and output-source
            // fields in this class are written only inside AdjustXPSFeats, which runs only from
            // the OK command.
            m_cancelCmd = new RelayCommand(() =>
            {
                m_inputActions.Value = m_inputActionsStartingValue;
                DialogResult = false;
            });

            // normal fields
            m_currentOpMode = fieldViewModelFactory.Create(node, ParameterKeys.kmnMode, "Mode", "Operating Mode");
            // Shadow fields on the capture-update register; their values reach the node only
            // through the CommitValue calls in the advanced branch of AdjustXPSFeats.
            InputACapturePosition = fieldViewModelFactory.CreateShadow(node, ParameterKeys.kRegisterCaptureUpdate, "Capture position when Input A...");
            InputBCapturePosition = fieldViewModelFactory.CreateShadow(node, ParameterKeys.kRegisterCaptureUpdate, "Capture position when Input B...");
            // A second field on the same mode register as m_currentOpMode; only AdjustXPSFeats
            // writes it, masking it when neither input is a limit sensor.
            m_limitSwitchMode = fieldViewModelFactory.Create(node, ParameterKeys.kmnMode, "LimitMode");
            // Must be created before the IsAdvanced check further down, because IsAdvanced reads
            // this field's ValueBool.
            m_advancedModelField = fieldViewModelFactory.Create(node, ParameterKeys.kmnCtl, "Advanced", "Advanced Model");

            // Output-source bits that AdjustXPSFeats sets from the state of the matching feature
            // registers: limit sources from whole-register values, node stop from the user's
            // choice.
            m_outSrcPosLim = fieldViewModelFactory.Create(node, ParameterKeys.kOutputSource, "PosLimitHit");
            m_outSrcNegLim = fieldViewModelFactory.Create(node, ParameterKeys.kOutputSource, "NegLimitHit");
            m_outSrcNodeStop = fieldViewModelFactory.Create(node, ParameterKeys.kOutputSource, "NodeStop");
            // Plain and "Not" bits for each input in the positive and negative limit feature
            // registers; IsLimitSwitchSetup treats an input as configured when at least one of its
            // four bits is set.
            m_featPosLimInANot = fieldViewModelFactory.Create(node, ParameterKeys.kLimitPosIn, "Not Input A");
            m_featPosLimInA = fieldViewModelFactory.Create(node, ParameterKeys.kLimitPosIn, "Input A");
            m_featNegLimInANot = fieldViewModelFactory.Create(node, ParameterKeys.kLimitNegIn, "Not Input A");
            m_featNegLimInA = fieldViewModelFactory.Create(node, ParameterKeys.kLimitNegIn, "Input A");

            m_featPosLimInBNot = fieldViewModelFactory.Create(node, ParameterKeys.kLimitPosIn, "Not Input B");
            m_featPosLimInB = fieldViewModelFactory.Create(node, ParameterKeys.kLimitPosIn, "Input B");
            m_featNegLimInBNot = fieldViewModelFactory.Create(node, ParameterKeys.kLimitNegIn, "Not Input B");
            m_featNegLimInB = fieldViewModelFactory.Create(node, ParameterKeys.kLimitNegIn, "Input B");

            // Node stop has only "Not" forms; AdjustXPSFeats sets each to whether that input is
            // chosen as node stop.
            m_featNodeStopInANot = fieldViewModelFactory.Create(node, ParameterKeys.kStopIn, "Not Input A");
            m_featNodeStopInBNot = fieldViewModelFactory.Create(node, ParameterKeys.kStopIn, "Not Input B");

            // Bits inside the Input Actions register that hold the user's choices, one per input
            // and action; these public fields are what the view binds to and what the validation
            // and write steps read.
            InputANodeStop = fieldViewModelFactory.Create(node, ParameterKeys.kInputActions, "Input A as Node Stop");
            InputBNodeStop = fieldViewModelFactory.Create(node, ParameterKeys.kInputActions, "Input B as Node Stop");

            InputATrqLim = fieldViewModelFactory.Create(node, ParameterKeys.kInputActions, "Input A as Torque Limiter");
            InputBTrqLim = fieldViewModelFactory.Create(node, ParameterKeys.kInputActions, "Input B as Torque Limiter");

            InputATrigger = fieldViewModelFactory.Create(node, ParameterKeys.kInputActions, "Input A as Trigger");
            InputBTrigger = fieldViewModelFactory.Create(node, ParameterKeys.kInputActions, "Input B as Trigger");

            InputALimit = fieldViewModelFactory.Create(node, ParameterKeys.kInputActions, "Input A as Limit Sensor");
            InputBLimit = fieldViewModelFactory.Create(node, ParameterKeys.kInputActions, "Input B as Limit Sensor");
            // Home sensor, enable, timer reset and attention bits are private; they only feed
            // CheckWarningTriangleA and CheckWarningTriangleB.
            m_inputAHomeSensor = fieldViewModelFactory.Create(node, ParameterKeys.kInputActions, "Input A as Home Sensor");
            m_inputBHomeSensor = fieldViewModelFactory.Create(node, ParameterKeys.kInputActions, "Input B as Home Sensor");

            m_inputAEnable = fieldViewModelFactory.Create(node, ParameterKeys.kInputActions, "Input A as Enable");
            m_inputBEnable = fieldViewModelFactory.Create(node, ParameterKeys.kInputActions, "Input B as Enable");
            
            m_inputATimerReset = fieldViewModelFactory.Create(node, ParameterKeys.kInputActions, "Input A as Timer Reset");
            m_inputBTimerReset = fieldViewModelFactory.Create(node, ParameterKeys.kInputActions, "Input B as Timer Reset");

            m_inputAAttention = fieldViewModelFactory.Create(node, ParameterKeys.kInputActions, "Input A as Attention");
            m_inputBAttention = fieldViewModelFactory.Create(node, ParameterKeys.kInputActions, "Input B as Attention");

            // XPS only configuration
            if (IsAdvanced)
            {
                // Positive Output Torques
                m_outSrcPosTrqFldbk = fieldViewModelFactory.Create(node, ParameterKeys.kOutputSource, "StartPosTrqFldBk");               
                // Created only when IsAdvanced held at construction; otherwise this and the other
                // advanced-only fields stay null. IsTorqueLimitSetup, AdjustXPSFeats and Dispose
                // all check for that null.
                m_featPosTrqFldbkInA = fieldViewModelFactory.Create(node, ParameterKeys.kStartPosTrqFldBk, "Input A");
                m_featPosTrqFldbkInANot = fieldViewModelFactory.Create(node, ParameterKeys.kStartPosTrqFldBk, "Not Input A");
                m_featPosTrqFldbkInB = fieldViewModelFactory.Create(node, ParameterKeys.kStartPosTrqFldBk, "Input B");
                m_featPosTrqFldbkInBNot = fieldViewModelFactory.Create(node, ParameterKeys.kStartPosTrqFldBk, "Not Input B");

                // Negative Output Torques
                m_outSrcNegTrqFldbk = fieldViewModelFactory.Create(node, ParameterKeys.kOutputSource, "StartNegTrqFldBk");
                // Negative torque feedback mirrors the positive set above: one output-source bit
                // and four per-input feature bits.
                m_featNegTrqFldbkInA = fieldViewModelFactory.Create(node, ParameterKeys.kStartNegTrqFldBk, "Input A");
                m_featNegTrqFldbkInANot = fieldViewModelFactory.Create(node, ParameterKeys.kStartNegTrqFldBk, "Not Input A");
                m_featNegTrqFldbkInB = fieldViewModelFactory.Create(node, ParameterKeys.kStartNegTrqFldBk, "Input B");
                m_featNegTrqFldbkInBNot = fieldViewModelFactory.Create(node, ParameterKeys.kStartNegTrqFldBk, "Not Input B");

                // Trigger
                m_outSrcTrig = fieldViewModelFactory.Create(node, ParameterKeys.kOutputSource, "Trigger");
                // Trigger has only plain Input A and Input B bits, with no "Not" forms.
                m_featTrigInA = fieldViewModelFactory.Create(node, ParameterKeys.kInputTrigIn, "Input A");
                m_featTrigInB = fieldViewModelFactory.Create(node, ParameterKeys.kInputTrigIn, "Input B");            
            }

            // Each handler is attached and then run once with this instance as sender. Every
            // derived property therefore starts in line with the node's current values rather than
            // waiting for the first change. The mode field feeds two handlers.
            m_nodeAccessLevel.AccessLevelChanged.AddHandler(UpdateWindowEnabled);
            m_currentOpMode.ValueChanged.AddHandler(UpdateWindowEnabled);
            UpdateWindowEnabled(this, EventArgs.Empty);
            m_currentOpMode.ValueChanged.AddHandler(ChangeCurrentOpMode);
            ChangeCurrentOpMode(this, EventArgs.Empty);
            // All eight Input A bits used by the warning-triangle test are subscribed, so the flag
            // is recomputed when any one of them changes.
            InputANodeStop.ValueChanged.AddHandler(CheckWarningTriangleA);
            InputATrqLim.ValueChanged.AddHandler(CheckWarningTriangleA);
            InputATrigger.ValueChanged.AddHandler(CheckWarningTriangleA);
            InputALimit.ValueChanged.AddHandler(CheckWarningTriangleA);
            m_inputAEnable.ValueChanged.AddHandler(CheckWarningTriangleA);
            m_inputATimerReset.ValueChanged.AddHandler(CheckWarningTriangleA);
            m_inputAAttention.ValueChanged.AddHandler(CheckWarningTriangleA);
            m_inputAHomeSensor.ValueChanged.AddHandler(CheckWarningTriangleA);
            CheckWarningTriangleA(this, EventArgs.Empty);
            // Same eight-way subscription for Input B, feeding its own triangle flag.
            InputBNodeStop.ValueChanged.AddHandler(CheckWarningTriangleB);
            InputBTrqLim.ValueChanged.AddHandler(CheckWarningTriangleB);
            InputBTrigger.ValueChanged.AddHandler(CheckWarningTriangleB);
            InputBLimit.ValueChanged.AddHandler(CheckWarningTriangleB);
            m_inputBEnable.ValueChanged.AddHandler(CheckWarningTriangleB);
            m_inputBTimerReset.ValueChanged.AddHandler(CheckWarningTriangleB);
            m_inputBAttention.ValueChanged.AddHandler(CheckWarningTriangleB);
            m_inputBHomeSensor.ValueChanged.AddHandler(CheckWarningTriangleB);
            CheckWarningTriangleB(this, EventArgs.Empty);
            // Each setup-form flag depends only on the A and B bits of one action, so only those
            // two fields are subscribed for it.
            InputANodeStop.ValueChanged.AddHandler(UpdateNodeStopFormAvailabiltiy);
            InputBNodeStop.ValueChanged.AddHandler(UpdateNodeStopFormAvailabiltiy);
            UpdateNodeStopFormAvailabiltiy(this, EventArgs.Empty);
            InputATrqLim.ValueChanged.AddHandler(UpdateTorqueLimitFormAvailability);
            InputBTrqLim.ValueChanged.AddHandler(UpdateTorqueLimitFormAvailability);
            UpdateTorqueLimitFormAvailability(this, EventArgs.Empty);
            InputALimit.ValueChanged.AddHandler(UpdateLimitSwitchFormAvailability);
            InputBLimit.ValueChanged.AddHandler(UpdateLimitSwitchFormAvailability);
            UpdateLimitSwitchFormAvailability(this, EventArgs.Empty);
        }

        // Ensures the settings are valid for Limit Switches
        private bool IsLimitSwitchSetup()
        {
            // The rules form an else-if chain, so only the first one that matches is applied.
            // Example: Input A is chosen as a limit sensor and both limit output sources are off,
            // so the first rule fails the check. With an output source on but none of Input A's
            // four limit bits set, the second rule fails it. With neither input chosen, no rule
            // can match and the result is true.
            bool propertiesValid = true;

            // Fails when either input is chosen as a limit sensor but neither the positive nor the
            // negative limit output source is on.
            if((InputALimit.ValueBool || InputBLimit.ValueBool) && !m_outSrcPosLim.ValueBool && !m_outSrcNegLim.ValueBool)
            {
                propertiesValid = false;
            }
            else if(InputALimit.ValueBool && !m_featPosLimInANot.ValueBool && !m_featPosLimInA.ValueBool &&
                !m_featNegLimInANot.ValueBool && !m_featNegLimInA.ValueBool)
            {
                // Fails when Input A is a limit sensor but none of its four limit feature bits is
                // set.
                propertiesValid = false;
            }
            else if(InputBLimit.ValueBool && !m_featPosLimInBNot.ValueBool && !m_featPosLimInB.ValueBool &&
                !m_featNegLimInBNot.ValueBool && !m_featNegLimInB.ValueBool)
            {
                propertiesValid = false;
            }
            else if (InputALimit.ValueBool && !InputBLimit.ValueBool && m_outSrcPosLim.ValueBool && !m_featPosLimInANot.ValueBool && !m_featPosLimInA.ValueBool &&
                m_outSrcNegLim.ValueBool && !m_featNegLimInANot.ValueBool && !m_featNegLimInA.ValueBool)
            {
                propertiesValid = false;
            }
            else if (InputBLimit.ValueBool && !InputALimit.ValueBool && m_outSrcPosLim.ValueBool && !m_featPosLimInBNot.ValueBool && !m_featPosLimInB.ValueBool &&
                m_outSrcNegLim.ValueBool && !m_featNegLimInBNot.ValueBool && !m_featNegLimInB.ValueBool)
            {
                propertiesValid = false;
            }

            // User has not enabled limit switches so open the Limit Switch Setup window
            if (!propertiesValid)
            {
                // Warns the user and then raises LimitSwitchNotSetup; the method still returns
                // false so the OK command stops.
                App.ShowMessageBox.Invoke(new MessageBoxParamGroup(
                    "Limit Switch settings have not been initialized. " +
                    "\nPlease choose your settings now.",
                    "Please choose your settings now",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK));

                m_limitSwitchNotSetup?.Invoke(this, new RoutedEventArgs());
            }
           
   
            return propertiesValid;
        }

        // Ensures the settings are valid for Torque Limits
        private bool IsTorqueLimitSetup()
        {
            // Gives the same result as the limit-switch check but uses the torque limiter choices
            // and the torque feedback output-source and feature bits.
            bool propertiesValid = true;

            // A null advanced-only field means they were not created because IsAdvanced was false
            // at construction, so the check passes without reading any bit.
            if(m_outSrcPosTrqFldbk == null || m_outSrcNegTrqFldbk == null || m_featPosTrqFldbkInANot == null ||
                m_featPosTrqFldbkInA == null || m_featNegTrqFldbkInANot == null || m_featNegTrqFldbkInA == null ||
                m_featPosTrqFldbkInBNot == null || m_featPosTrqFldbkInB == null || m_featNegTrqFldbkInBNot == null ||
                m_featNegTrqFldbkInB == null)
            {
                // this would be the case if this a Basic Model node, or if a user switches from an XPS node as the
                // active node before pressing the OK button
                propertiesValid = true; // XPS Feats aren't available so no way to configure Torque Limiting
                return propertiesValid;
            }

            // Fails when either input is a torque limiter but neither torque feedback output
            // source is on; the later rules fail an input that has none of its four torque
            // feedback bits set.
            if ((InputATrqLim.ValueBool || InputBTrqLim.ValueBool) && !m_outSrcPosTrqFldbk.ValueBool && !m_outSrcNegTrqFldbk.ValueBool)
            {
                propertiesValid = false;
            }
            else if(InputATrqLim.ValueBool && !m_featPosTrqFldbkInANot.ValueBool && !m_featPosTrqFldbkInA.ValueBool &&
                !m_featNegTrqFldbkInANot.ValueBool && !m_featNegTrqFldbkInA.ValueBool)
            {
                propertiesValid = false;
            }
            else if(InputBTrqLim.ValueBool && !m_featPosTrqFldbkInBNot.ValueBool && !m_featPosTrqFldbkInB.ValueBool &&
                !m_featNegTrqFldbkInBNot.ValueBool && !m_featNegTrqFldbkInB.ValueBool)
            {
                propertiesValid = false;
            }
            else if (InputATrqLim.ValueBool && !InputBTrqLim.ValueBool && m_outSrcPosTrqFldbk.ValueBool &&
                !m_featPosTrqFldbkInANot.ValueBool && !m_featPosTrqFldbkInA.ValueBool && m_outSrcNegTrqFldbk.ValueBool &&
                !m_featNegTrqFldbkInANot.ValueBool && !m_featNegTrqFldbkInA.ValueBool)
            {
                propertiesValid = false;
            }
            else if (InputBTrqLim.ValueBool && !InputATrqLim.ValueBool && m_outSrcPosTrqFldbk.ValueBool &&
                !m_featPosTrqFldbkInBNot.ValueBool && !m_featPosTrqFldbkInB.ValueBool && m_outSrcNegTrqFldbk.ValueBool &&
                !m_featNegTrqFldbkInBNot.ValueBool && !m_featNegTrqFldbkInB.ValueBool)
            {
                propertiesValid = false;
            }

            // User has not yet configured and saved any torque limiting settings, so open the Torque Limit Setup
            // window on top
            if (!propertiesValid)
            {
                // Warns and raises TorqueLimitingNotSetup; the false result makes the OK command
                // return before AdjustXPSFeats.
                App.ShowMessageBox.Invoke(new MessageBoxParamGroup(
                    "Torque Limiting settings have not been initialized. " +
                    "\nPlease choose your settings now.",
                    "Please choose your settings now",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.OK));
                m_torqueLimitingNotSetup?.Invoke(this, new RoutedEventArgs());
            }

            return propertiesValid;
        }

        // Updates the XPS Feats to be save into the node. Must be applied at the time of saving since any references
        // to the features will become invalid after making changes to the register to not cause issues
        private void AdjustXPSFeats()
        {
            // Adjusts the Node Stop outputs and features
            if (InputANodeStop.ValueBool || InputBNodeStop.ValueBool)
            {
                // When either input is node stop, the output source is turned on and each input's
                // "Not" stop bit follows its choice. Example: A chosen and B not gives output on,
                // A bit true, B bit false.
                bool isAStop = InputANodeStop.ValueBool;
                bool isBStop = InputBNodeStop.ValueBool;

                m_outSrcNodeStop.ValueBool = true;
                m_featNodeStopInANot.ValueBool = isAStop;
                m_featNodeStopInBNot.ValueBool = isBStop;
            }
            else
            {
                // With neither input chosen, both input stop bits are cleared. The output source
                // is cleared only when the stop register's Value parses as hexadecimal zero: "0"
                // turns it off, while "4" leaves it as it was.
                m_featNodeStopInANot.ValueBool = false;
                m_featNodeStopInBNot.ValueBool = false;
                // only if it hasn't already been initialized with some positive Command Stops
                if (Convert.ToInt32(m_featNodeStop.Value, 16) == 0)
                {
                    m_outSrcNodeStop.ValueBool = false;
                }
            }

            // only on advanced model do we need to deal with these outputs and features
            if (m_advancedModelField.ValueBool && m_outSrcTrig != null && m_featTrigInA != null && m_featTrigInB != null
                && m_featNegTrqFldbkInA != null && m_featNegTrqFldbkInANot != null && m_featPosTrqFldbkInANot != null
                && m_featPosTrqFldbkInA != null && m_featNegTrqFldbkInBNot != null && m_featNegTrqFldbkInB != null
                && m_featPosTrqFldbkInBNot != null && m_featPosTrqFldbkInB != null && m_outSrcPosTrqFldbk != null && m_outSrcNegTrqFldbk != null)
            {                
                // Adjust the XPS Feats to work for the user selected limit switch configuration
                // Input A or B is used for the trigger (acceleration or torque feedback)
                if (InputATrigger.ValueBool || InputBTrigger.ValueBool)
                {
                    // Runs only when the advanced bit reads true and every advanced-only field
                    // exists. A node counted as advanced only through its hardware platform gets
                    // the fields but skips these writes while that bit reads false. Trigger
                    // follows the node-stop pattern with plain bits.
                    bool isInTrigA = InputATrigger.ValueBool;
                    bool isInTrigB = InputBTrigger.ValueBool;

                    m_outSrcTrig.ValueBool = true;
                    m_featTrigInA.ValueBool = isInTrigA;
                    m_featTrigInB.ValueBool = isInTrigB;
                }
                else
                {
                    m_featTrigInA.ValueBool = false;
                    m_featTrigInB.ValueBool = false;
                    // Same zero test as node stop: the trigger output source is cleared only when
                    // the whole trigger feature register parses as hexadecimal zero.
                    if(Convert.ToInt32(m_featTrigger.Value, 16) == 0)
                    {
                        m_outSrcTrig.ValueBool = false;
                    }
                }

                // so that you don't set Input A (Input B) but still have not/stopVar checked, this could cause a bad
                // fault and auto enable, can happen if you press Restore defaults as well
                if (!InputATrqLim.ValueBool)
                {
                    // Clears all four of Input A's torque feedback bits when A is not a torque
                    // limiter.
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

                // Each torque output source follows its whole feature register: hex text "0" turns
                // it off, "2" turns it on. Convert.ToInt32 with base 16 throws FormatException on
                // text that is not hexadecimal.
                int iPosTrqFldbk = Convert.ToInt32(m_featPosTrqFldbk.Value, 16);
                int iNegTrqFldbk = Convert.ToInt32(m_featNegTrqFldbk.Value, 16);

                m_outSrcPosTrqFldbk.ValueBool = iPosTrqFldbk != 0;
                m_outSrcNegTrqFldbk.ValueBool = iNegTrqFldbk != 0;

                // now that torque limiting was set then save the capture position features
                // need to do this after in case the PosTrqFldBk has been setup
                InputACapturePosition.CommitValue();
                // These are the only CommitValue calls in this class, so capture settings are
                // written only here, on OK, after the torque feedback bits are set.
                InputBCapturePosition.CommitValue();
            }           

            // Adjust if Input A or Input B are limit switches
            bool isLimA = InputALimit.ValueBool;
            // Limit-switch cleanup sits outside the advanced block and applies to every node. Each
            // input not chosen as a limit sensor has its four limit feature bits cleared.
            bool isLimB = InputBLimit.ValueBool;
            if (!isLimA)
            {
                m_featNegLimInANot.ValueBool = false;
                m_featNegLimInA.ValueBool = false;
                m_featPosLimInANot.ValueBool = false;
                m_featPosLimInA.ValueBool = false;
            }
            if (!isLimB)
            {
                m_featNegLimInBNot.ValueBool = false;
                m_featNegLimInB.ValueBool = false;
                m_featPosLimInBNot.ValueBool = false;
                m_featPosLimInB.ValueBool = false;
            }
                       
            // Both limit output sources are set from the whole registers, with no keep-as-is case:
            // "0" gives off, "1" gives on.
            int NegLim = System.Convert.ToInt32(m_featNegLim.Value, 16);            
            int PosLim = System.Convert.ToInt32(m_featPosLim.Value, 16);
            m_outSrcNegLim.ValueBool = NegLim != 0;           
            m_outSrcPosLim.ValueBool = PosLim != 0;

            // Mode to respond to Negative/Positive limit switch hits
            // Ensures no direction is disabled due to Input A/ must be done after the features are set up for limit switches
            if (!isLimA && !isLimB)
            {
                // Runs only when neither input is a limit sensor and after the limit bits above.
                // &= 0x6 keeps only bits 1 and 2 of the field, e.g. 0x7 becomes 0x6 and 0x9
                // becomes 0x0.
                m_limitSwitchMode.ValueUInt &= 0x6;
            }
        }      

        /// <summary>
        /// OK button callback that saves the values to the node.
        /// </summary>
        public IRelayCommand OkClick => IsDisposed ? null : m_okCmd;

        /// <summary>
        /// CANCEL button callback that resets the required values and closes the window.
        /// </summary>
        public IRelayCommand CancelClick => IsDisposed ? null : m_cancelCmd;

        /// <summary>
        /// Enables or disables window based on the access level and the operating mode.
        /// </summary>
        private void UpdateWindowEnabled(object s, EventArgs e) =>
            Enabled = (m_nodeAccessLevel.Current >= AccessLevel.Engineer) && (m_currentOpMode?.ValueUInt == 0x14);

        /// <summary>
        /// Determines whether the window will be enabled or greyed-out.
        /// </summary>
        public bool Enabled
        {
            // Set only by UpdateWindowEnabled. It is true only when the access level is at least
            // Engineer and the mode field reads 0x14; with a null mode field the comparison is
            // null against 0x14, which gives false.
            get => m_enabled;
            private set => SetProperty(ref m_enabled, value);
        }
        private bool            m_enabled;

        /// <summary>
        /// Gets whether advanced features (XPS, iPC-S-60) are enabled or not.
        /// advanced featurse = XPS features such as: Torque Limiting, Timer, Timer Reset, Trigger, and Attention
        /// </summary>
        public bool IsAdvanced => m_advancedModelField.ValueBool || m_node?.HardwarePlatform == cliMNOptionReg._hwPlatforms.kXPS;

        /// <summary>
        /// Determines whether the operating mode is step and direction or quadrature.
        /// </summary>
        private void ChangeCurrentOpMode(object sender, EventArgs e)
        {
            // previously aliased is easier to check this way in case operating mode is null
            if (m_currentOpMode == null)
            {
                InStepAndDirMode = false;
                InQuadMode = false;
                return;
            }

            // Casts the raw field value to OperatingMode. A value that matches neither member
            // leaves both flags false, and the two flags are never true together.
            OperatingMode mode = (OperatingMode)m_currentOpMode.ValueUInt;

            InStepAndDirMode = mode == OperatingMode.STEP_AND_DIRECTION;
            InQuadMode = mode == OperatingMode.QUADRATURE_A_B;
        }

        /// <summary>
        /// Gets whether the operating mode is set to step and direction
        /// </summary>
        public bool InStepAndDirMode
        {
            get => m_inStepAndDirMode;
            private set => SetProperty(ref m_inStepAndDirMode, value);
        }
        private bool m_inStepAndDirMode;

        /// <summary>
        /// Gets whether the operating mode is set to quadrature.
        /// </summary>
        public bool InQuadMode
        {
            get => m_inQuadMode;
            private set => SetProperty(ref m_inQuadMode, value);
        }
        private bool m_inQuadMode;

        /// <summary>
        /// Updates whether the Node Stop configuration form is active or not.
        /// </summary>
        private void UpdateNodeStopFormAvailabiltiy(object sender, EventArgs e) =>
            NodeStopSetupEnabled = InputANodeStop.ValueBool || InputBNodeStop.ValueBool;

        public bool NodeStopSetupEnabled
        {
            // True while either input is chosen as node stop; recomputed on every change of
            // InputANodeStop or InputBNodeStop.
            get => m_nodeStopSetupEnabled;
            private set => SetProperty(ref m_nodeStopSetupEnabled, value);
        }
        bool m_nodeStopSetupEnabled = false;

        /// <summary>
        /// Updates whether the Torque Limit configuration form is active or not.
        /// </summary>
        private void UpdateTorqueLimitFormAvailability(object sender, EventArgs e) =>
            TorqueLimitSetupEnabled = InputATrqLim.ValueBool || InputBTrqLim.ValueBool;
            /// <summary>
            /// Backing field for TorqueLimitSetupEnabled; it is false until the constructor's first
            /// UpdateTorqueLimitFormAvailability call.
            /// </summary>
            bool m_torqueLimitSetupEnabled = false;

        public bool TorqueLimitSetupEnabled
        {
            // True while either input is chosen as torque limiter.
            get => m_torqueLimitSetupEnabled;
            private set => SetProperty(ref m_torqueLimitSetupEnabled, value);
        }

        /// <summary>
        /// Updates whether the Limit Switch configuration form is active or not.
        /// </summary>
        private void UpdateLimitSwitchFormAvailability(object sender, EventArgs e) =>
            LimitSwitchSetupEnabled = InputALimit.ValueBool || InputBLimit.ValueBool;

        public bool LimitSwitchSetupEnabled
        {
            // True while either input is chosen as limit sensor.
            get => m_limitSwitchSetupEnabled;
            private set => SetProperty(ref m_limitSwitchSetupEnabled, value);
        }
        private bool m_limitSwitchSetupEnabled = false;

        /// <summary>
        /// Determines whether the warning triangle should be shown in the Main Window.
        /// </summary>
        private void CheckWarningTriangleA(object sender, EventArgs e) =>
            ShowWarningTriangleA = (InputANodeStop.ValueBool || InputATrqLim.ValueBool || InputATrigger.ValueBool || InputALimit.ValueBool) &&
            (m_inputAEnable.ValueBool || m_inputATimerReset.ValueBool || m_inputAAttention.ValueBool || m_inputAHomeSensor.ValueBool);

        public bool ShowWarningTriangleA
        {
            // True when Input A is chosen for at least one of node stop, torque limiter, trigger
            // or limit sensor, and also for at least one of enable, timer reset, attention or home
            // sensor. Node stop plus enable shows it; node stop plus trigger alone does not.
            get => m_showWarningTriangleA;
            private set => SetProperty(ref m_showWarningTriangleA, value);
        }
        private bool m_showWarningTriangleA;


        /// <summary>
        /// Same two-group test as CheckWarningTriangleA, applied to Input B's bits.
        /// </summary>
        private void CheckWarningTriangleB(object sender, EventArgs e) =>
            ShowWarningTriangleB = (InputBNodeStop.ValueBool || InputBTrqLim.ValueBool || InputBTrigger.ValueBool || InputBLimit.ValueBool) &&
            (m_inputBEnable.ValueBool || m_inputBTimerReset.ValueBool || m_inputBAttention.ValueBool || m_inputBHomeSensor.ValueBool);

        public bool ShowWarningTriangleB
        {
            // Set only by CheckWarningTriangleB, once at construction and then on each change of
            // the eight Input B bits it reads.
            get => m_showWarningTriangleB;
            private set => SetProperty(ref m_showWarningTriangleB, value);
        }
        private bool m_showWarningTriangleB;

        /// <summary>
        /// Public so the view can bind the capture settings; nothing is written to the node until
        /// AdjustXPSFeats commits them.
        /// </summary>
        public IFieldShadowVM InputACapturePosition { get; }
        public IFieldShadowVM InputBCapturePosition { get; }
        

        private readonly INodeAccessLevel m_nodeAccessLevel;
        /// <summary>
        /// Register text read at construction, before any edit in this dialog; Cancel assigns it
        /// back unchanged.
        /// </summary>
        private readonly string m_inputActionsStartingValue;

        // Input Actions alt-parameter
        private readonly INode m_node;
        /// <summary>
        /// Disposed in Dispose together with the feature registers below.
        /// </summary>
        private readonly IParameterVM m_inputActions;

        // XPS Features
        private readonly IParameterVM m_featNodeStop;
        /// <summary>
        /// Parsed with base 16 in AdjustXPSFeats to decide whether output sources stay on.
        /// </summary>
        private readonly IParameterVM m_featPosTrqFldbk;
        private readonly IParameterVM m_featNegTrqFldbk;
        private readonly IParameterVM m_featPosLim;
        private readonly IParameterVM m_featNegLim;
        private readonly IParameterVM m_featTrigger;
        private readonly IFieldVM m_currentOpMode;
        public IFieldVM InputANodeStop { get; }
        public IFieldVM InputBNodeStop { get; }
        public IFieldVM InputATrqLim { get; }
        public IFieldVM InputBTrqLim { get; }
        public IFieldVM InputATrigger { get; }
        public IFieldVM InputBTrigger { get; }
        public IFieldVM InputALimit { get; }
        public IFieldVM InputBLimit { get; }       
        /// <summary>
        /// Shares the mode register with m_currentOpMode but is a separate field view model, so
        /// both are disposed.
        /// </summary>
        private readonly IFieldVM m_limitSwitchMode;
        private readonly IFieldVM m_advancedModelField;

        private readonly IFieldVM m_outSrcPosLim;
        private readonly IFieldVM m_outSrcNegLim;
        private readonly IFieldVM m_outSrcNodeStop;
        private readonly IFieldVM m_featPosLimInANot;
        private readonly IFieldVM m_featPosLimInA;
        private readonly IFieldVM m_featNegLimInANot;
        private readonly IFieldVM m_featNegLimInA;

        private readonly IFieldVM m_featPosLimInBNot;
        private readonly IFieldVM m_featPosLimInB;
        private readonly IFieldVM m_featNegLimInBNot;
        private readonly IFieldVM m_featNegLimInB;

        private readonly IFieldVM m_featNodeStopInANot;
        private readonly IFieldVM m_featNodeStopInBNot;
        private readonly IFieldVM m_inputAHomeSensor;
        private readonly IFieldVM m_inputBHomeSensor;

        private readonly IFieldVM m_inputAEnable;
        private readonly IFieldVM m_inputBEnable;       
        private readonly IFieldVM m_inputATimerReset;
        private readonly IFieldVM m_inputBTimerReset;
        private readonly IFieldVM m_inputAAttention;
        private readonly IFieldVM m_inputBAttention;
        // XPS Only Features
        private readonly IFieldVM m_outSrcPosTrqFldbk;
        /// <summary>
        /// Null unless IsAdvanced held at construction; every use checks for null first.
        /// </summary>
        private readonly IFieldVM m_featPosTrqFldbkInA;
        private readonly IFieldVM m_featPosTrqFldbkInANot;
        private readonly IFieldVM m_featPosTrqFldbkInB;
        private readonly IFieldVM m_featPosTrqFldbkInBNot;
        private readonly IFieldVM m_outSrcNegTrqFldbk;
        private readonly IFieldVM m_featNegTrqFldbkInA;
        private readonly IFieldVM m_featNegTrqFldbkInANot;
        private readonly IFieldVM m_featNegTrqFldbkInB;
        private readonly IFieldVM m_featNegTrqFldbkInBNot;
        private readonly IFieldVM m_outSrcTrig;
        private readonly IFieldVM m_featTrigInA;
        private readonly IFieldVM m_featTrigInB;

        /// <summary>
        /// Indicates the result from the dialog
        /// </summary>
        public bool? DialogResult
        {
            // Null until OK or Cancel completes: OK sets true, Cancel sets false, and an OK that
            // fails a check leaves it unchanged.
            get => m_dialogResult;
            private set => SetProperty(ref m_dialogResult, value);
        }
        bool? m_dialogResult;
        /// <summary>
        /// Built in the constructor and disposed last in Dispose; OkClick and CancelClick return
        /// null once IsDisposed is true.
        /// </summary>
        private readonly RelayCommand  m_okCmd;
        private readonly RelayCommand  m_cancelCmd;

        protected override void Dispose(bool disposing)
        {
            // Returns at once when already disposed; otherwise the base cleanup runs before this
            // class releases its handlers and view models.
            if (IsDisposed)
                return;
            base.Dispose(disposing);

            if (disposing)
            {
                // remove event handlers
                m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(UpdateWindowEnabled);
                // Each handler attached in the constructor is removed here before its source field
                // is disposed further down.
                m_currentOpMode.ValueChanged.RemoveHandler(UpdateWindowEnabled);
                m_currentOpMode.ValueChanged.RemoveHandler(ChangeCurrentOpMode);
                InputANodeStop.ValueChanged.RemoveHandler(CheckWarningTriangleA); ;
                InputATrqLim.ValueChanged.RemoveHandler(CheckWarningTriangleA); ;
                InputATrigger.ValueChanged.RemoveHandler(CheckWarningTriangleA); ;
                InputALimit.ValueChanged.RemoveHandler(CheckWarningTriangleA); ;
                m_inputAEnable.ValueChanged.RemoveHandler(CheckWarningTriangleA);
                m_inputATimerReset.ValueChanged.RemoveHandler(CheckWarningTriangleA);
                m_inputAAttention.ValueChanged.RemoveHandler(CheckWarningTriangleA);
                m_inputAHomeSensor.ValueChanged.RemoveHandler(CheckWarningTriangleA);
                InputBNodeStop.ValueChanged.RemoveHandler(CheckWarningTriangleB);
                InputBTrqLim.ValueChanged.RemoveHandler(CheckWarningTriangleB);
                InputBTrigger.ValueChanged.RemoveHandler(CheckWarningTriangleB);
                InputBLimit.ValueChanged.RemoveHandler(CheckWarningTriangleB);
                m_inputBEnable.ValueChanged.RemoveHandler(CheckWarningTriangleB);
                m_inputBTimerReset.ValueChanged.RemoveHandler(CheckWarningTriangleB);
                m_inputBAttention.ValueChanged.RemoveHandler(CheckWarningTriangleB);
                m_inputBHomeSensor.ValueChanged.RemoveHandler(CheckWarningTriangleB);
                InputANodeStop.ValueChanged.RemoveHandler(UpdateNodeStopFormAvailabiltiy);
                InputBNodeStop.ValueChanged.RemoveHandler(UpdateNodeStopFormAvailabiltiy);
                InputATrqLim.ValueChanged.RemoveHandler(UpdateTorqueLimitFormAvailability);
                InputBTrqLim.ValueChanged.RemoveHandler(UpdateTorqueLimitFormAvailability);
                InputALimit.ValueChanged.RemoveHandler(UpdateLimitSwitchFormAvailability);
                InputBLimit.ValueChanged.RemoveHandler(UpdateLimitSwitchFormAvailability);

                // dispose of input actions paramater
                m_inputActions.Dispose();

                // dispose of XPS features
                m_featNodeStop.Dispose();
                m_featPosTrqFldbk.Dispose();
                m_featNegTrqFldbk.Dispose();
                m_featPosLim.Dispose();
                m_featNegLim.Dispose();
                m_featTrigger.Dispose();

                // dispose of normal fields
                m_currentOpMode.Dispose();
                m_limitSwitchMode.Dispose();
                m_advancedModelField.Dispose();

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

                // removing handlers done at beginning and shared with Trigger Timer Reset and Attention so can't be put in XPS only
                // XPS-only Features
                m_outSrcPosTrqFldbk?.Dispose();
                // Null-conditional because these fields exist only when IsAdvanced held at
                // construction.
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

                // Capture shadows and the public Input Actions fields are disposed only after
                // every handler on them was removed above.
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

                // Events and commands are released after all view models.
                m_limitSwitchNotSetup.Dispose();
                m_torqueLimitingNotSetup.Dispose();

                m_okCmd.Dispose();
                m_cancelCmd.Dispose();
            }
        }
    }
}
