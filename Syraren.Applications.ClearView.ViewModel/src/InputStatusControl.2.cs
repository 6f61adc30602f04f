/*
 * Turns a node's input-related parameters into bindable display state for two inputs: their live
 * on/off state, labels that follow the homing operational mode, whether each input has any
 * function assigned, and a warning text describing what each assigned function does. The
 * constructor gets field and parameter view models from the node through the supplied factories.
 * It hooks each one's ValueChanged event to a matching Update method, then runs those updates once
 * so the properties start out populated. Input A is read from the low 16 bits of the input-actions
 * hex value and Input B from the high 16 bits. Dispose detaches the same handlers and disposes the
 * factory-created view models.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.Logging;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Controls.Scope;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Represents an object that reflects the state of the two inputs for the Torque, Velocity/Index, and Position consoles.
    /// </summary>
    internal class InputStatusControl : ObservableObject, IRebindToActiveNode, IIoStatusControl
    {
        #region IIoStatusControl implementation

        /// <summary>
        /// Defaults stay in place when the node is null; UpdateInputLabels replaces them and raises
        /// PropertyChanged itself, because these setters do not.
        /// </summary>
        public string IoALabel { get; private set; } = "Input A";
        public string IoBLabel { get; private set; } = "Input B";
        /// <summary>
        /// False when no node was supplied, since the view model is then never created; otherwise
        /// mirrors the InA field of the input-state parameter.
        /// </summary>
        public bool IoA => m_inAViewModel != null && m_inAViewModel.ValueBool;
        /// <summary>
        /// Only re-raises PropertyChanged; IoA is computed on each read, so there is no stored
        /// value to refresh.
        /// </summary>
        private void UpdateIoA(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(IoA));
        }

        /// <summary>
        /// True when Input A's word of the input-actions value has any bit set; stays false until
        /// UpdateIoAIsSetUp has run with a non-null input-actions parameter.
        /// </summary>
        public bool IoAIsSetUp
        {
            get => m_inputAIsSetup;
            private set => SetProperty(ref m_inputAIsSetup, value);
        }
        /// <summary>
        /// Runs on every input-actions change and once from the constructor. The value is parsed as
        /// hexadecimal text; for example "00050000" gives 0x50000, whose low 16 bits are zero, so
        /// Input A is reported as not set up while Input B is.
        /// </summary>
        private void UpdateIoAIsSetUp(object sender, EventArgs e)
        {
            if (m_inputActions != null)
            {
                var inputValInt = Convert.ToInt32(m_inputActions.Value, 16);
                // Masking to the low word before the cast keeps Input B's bits out of this test.
                IoAIsSetUp = unchecked((ushort)(inputValInt & 0xFFFF)) != 0;
            }  
        }

        public string IoAMessage
        {
            get => m_inputAMessage;
            private set => SetProperty(ref m_inputAMessage, value);
        }
        /// <summary>
        /// Public and shaped as an event handler so it can be subscribed to every field that
        /// affects Input A's text; each of them triggers the same full rebuild.
        /// </summary>
        public void UpdateIoAMessage(object sender, EventArgs e)
        {
            IoAMessage = BuildIoMessage(true);
        }

        /// <summary>
        /// Reads the InB field of the same input-state parameter that supplies IoA.
        /// </summary>
        public bool IoB => m_inBViewModel != null && m_inBViewModel.ValueBool;
        private void UpdateIoB(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(IoB));
        }

        public bool IoBIsSetUp
        {
            get => m_inputBIsSetup;
            private set => SetProperty(ref m_inputBIsSetup, value);
        }
        private void UpdateIoBIsSetUp(object sender, EventArgs e)
        {
            if (m_inputActions != null)
            {
                var inputValInt = Convert.ToInt32(m_inputActions.Value, 16);
                // The shift is arithmetic, so a value whose top hex digit is 8 or above is
                // negative and fills the upper bits with ones; the ushort cast drops those and
                // keeps exactly the original high word. For "80000001" the shifted value's low
                // word is 0x8000, so Input B counts as set up.
                IoBIsSetUp = unchecked((ushort)(inputValInt >> 16)) != 0;
            }   
        }

        public string IoBMessage
        {
            get => m_ioBMessage;
            private set => SetProperty(ref m_ioBMessage, value);
        }
        /// <summary>
        /// Rebuilt from scratch on any change to input actions or to one of Input B's limit or
        /// at-home fields.
        /// </summary>
        public void UpdateIoBMessage(object sender, EventArgs e)
        {
            IoBMessage = BuildIoMessage(false);
        }

        /// <summary>Builds the warning string for the given input from its 16-bit input function value.</summary>
        private string BuildIoMessage(bool forInputA)
        {
            var warnings = new StringBuilder();
            var inputValInt = Convert.ToInt32(m_inputActions.Value, 16);
            // Input A takes the low word and Input B the high word of the same parsed value,
            // matching UpdateIoAIsSetUp and UpdateIoBIsSetUp.
            var inputVal = unchecked((ushort)(forInputA ? (inputValInt & 0xFFFF) : inputValInt >> 16));
            
            // A zero word gets its own fixed text; a nonzero word whose set bits all lack a
            // warning yields an empty string instead.
            if (inputVal == 0)
            {
                return $"{(forInputA ? "Input A" : "Input B")} not set to control anything";
            }

            // The mask walks bits 0 through 15 in order, so messages appear in ascending bit
            // order. For inputVal 0x0005 only bits 0 and 2 pass the test, and their warnings, if
            // not blank, are joined by a single newline.
            ushort checkMask = 1;
            for (int bitNum = 0; bitNum < 16; bitNum++)
            {
                if ((inputVal & checkMask) != 0)
                {
                    var warn = GetInputWarning(forInputA, bitNum);
                    if (!string.IsNullOrWhiteSpace(warn))
                    {
                        if (warnings.Length > 0)
                        {
                            warnings.Append("\n");
                        }
                        warnings.Append(warn);
                    }

                }
                checkMask *= 2;
            }

            // Empty when every set bit maps to a function with no warning.
            return warnings.ToString();
        }

        /// <summary>Returns the warning message for the given input and input function/bit number
        /// if there is one, else returns empty string.</summary>
        private string GetInputWarning(bool forInputA, int bitNum)
        {
            // The bit position itself is cast to InputFunctionBits, so the enum's numeric values
            // act as bit indexes rather than masks.
            var inFuncs = (InputFunctionBits)bitNum;

            switch (inFuncs)
            {
                // These three functions share one generic message.
                case InputFunctionBits.DisableOnInput:
                case InputFunctionBits.UserProgram1:
                case InputFunctionBits.UserProgram2:
                    return "The effect of this input has been user-programmed";
                case InputFunctionBits.StepMoveRequest:
                    return "Start a triggered-type move when Input turns on";
                case InputFunctionBits.ClearMove:
                    return "Stop motor when Input turns off";
                case InputFunctionBits.AtHome:
                    // The at-home field for the chosen input decides whether the home signal is
                    // described as turning on or off.
                    var atHomeField = forInputA ? m_atHomeInInputA : m_atHomeInInputB;
                    return $"Signal home position when Input turns {(atHomeField.ValueBool ? OnStr : OffStr)}";
                // Torque limiting and motion limiting share the same direction and polarity logic,
                // each with four fields per input: positive and negative direction, each for the
                // input and for its inverted "Not" form.
                case InputFunctionBits.TorqueLimitedByInput:
                    (string direction, string trigger) tDirectionTrigger;
                    if (forInputA)
                    {
                        tDirectionTrigger = GetDirectionAndPolarity(m_trqLimPosInInputA, m_trqLimNegInInputA,
                            m_trqLimPosInInputANot, m_trqLimNegInInputANot);
                    }
                    else
                    {
                        tDirectionTrigger = GetDirectionAndPolarity(m_trqLimPosInInputB, m_trqLimNegInInputB,
                            m_trqLimPosInInputBNot, m_trqLimNegInInputBNot);
                    }
                    return $"Limit {tDirectionTrigger.direction} torque when Input turns {tDirectionTrigger.trigger}";
                case InputFunctionBits.LimitMotionByInput:
                    (string lmDirection, string lmTrigger) lmDirectionTrigger;
                    if (forInputA)
                    {
                        lmDirectionTrigger = GetDirectionAndPolarity(m_inLimPosInInputA, m_inLimNegInInputA,
                            m_inLimPosInInputANot, m_inLimNegInInputANot);
                    }
                    else
                    {
                        lmDirectionTrigger = GetDirectionAndPolarity(m_inLimPosInInputB, m_inLimNegInInputB,
                            m_inLimPosInInputBNot, m_inLimNegInInputBNot);
                    }
                    return $"Limit {lmDirectionTrigger.lmDirection} motion when Input turns {lmDirectionTrigger.lmTrigger}";
                // Any bit not listed above gives empty text, which BuildIoMessage skips.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns a direction text and the input level that triggers it. The non-inverted pair is
        /// checked first, so if either of it is set the inverted pair is ignored. The positive
        /// field maps to CCW and the negative to CW, and both together give "CW &amp; CCW". For
        /// example, only PosInputNot set yields ("CCW", "off").
        /// </summary>
        private (string direction, string trigger) GetDirectionAndPolarity(IFieldVM PosInput, IFieldVM NegInput,
            IFieldVM PosInputNot, IFieldVM NegInputNot)
        {
            // If none of the four fields is set, both parts stay "NOT FOUND" and appear that way
            // in the message.
            var direction = NotFoundStr;
            var trigger = NotFoundStr;
            if (PosInput.ValueBool || NegInput.ValueBool)
            {
                trigger = OnStr;

                if (PosInput.ValueBool && NegInput.ValueBool)
                {
                    direction = BothDirectionsStr;
                }
                else
                {
                    direction = PosInput.ValueBool ? CounterClockwiseStr : ClockwiseStr;
                }
            }
            else if (PosInputNot.ValueBool || NegInputNot.ValueBool)
            {
                trigger = OffStr;

                if (PosInputNot.ValueBool && NegInputNot.ValueBool)
                {
                    direction = BothDirectionsStr;
                }
                else
                {
                    direction = PosInputNot.ValueBool ? CounterClockwiseStr : ClockwiseStr;
                }
            }

            return (direction, trigger);
        }
        #endregion IIoStatusControl implementation

        #region IRebindToActiveNode implementation
        /// <summary>
        /// The parameterless form binds to the active node of the application's network tree and
        /// the shared factory instances; the internal constructor takes them explicitly.
        /// </summary>
        public InputStatusControl() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance,
            Syraren.Applications.ClearView.ViewModel.Field.FieldVMFactory.Instance) { }

        /// <summary>
        /// Constructor of the InputStatusControl class for the given node.
        /// </summary>
        internal InputStatusControl(INode node, IParamVMFactory paramViewModelFactory,
            IFieldVMFactory fieldViewModelFactory)
        {
            // With a null node nothing is created or subscribed: labels keep their defaults, IoA
            // and IoB are false, the set-up flags are false and both messages stay null.
            if ((m_node = node) != null)
            {
                // Get the node's operational mode field from its parameter collection and listen for changes.
                m_node.TryGetField(ParameterKeys.HOMING_OPERATIONAL_MODE_3_171, "Mode", out m_opMode);
                // TryGetField may leave either field null, so every later use of m_opMode and
                // m_dirInputReverse is null-conditional.
                m_node.TryGetField(ParameterKeys.HOMING_OPERATIONAL_MODE_3_171, "DirInputReverse", out m_dirInputReverse);
                m_opMode?.ValueChanged.AddHandler(UpdateInputLabels);
                m_dirInputReverse?.ValueChanged.AddHandler(UpdateInputLabels);

                // Set up fields for reading input state and function, and subscribe to value changed events.
                m_inAViewModel = fieldViewModelFactory.Create(m_node, ParameterKeys.INA_STATE_181, "InA", null);
                // Both inputs come from the same input-state parameter, told apart only by field
                // name.
                m_inBViewModel = fieldViewModelFactory.Create(m_node, ParameterKeys.INA_STATE_181, "InB", null);
                m_inAViewModel.ValueChanged.AddHandler(UpdateIoA);
                m_inBViewModel.ValueChanged.AddHandler(UpdateIoB);

                // Only the tuple's viewModel is kept; its ValueChanged event drives four handlers:
                // both set-up flags and both messages.
                var inputTup = paramViewModelFactory.TryCreate(m_node, ParameterKeys.INPUTACTIONS_413, ParamNameFormatEnum.Long);
                m_inputActions = inputTup.viewModel;
                m_inputActions.ValueChanged.AddHandler(UpdateIoAIsSetUp);
                m_inputActions.ValueChanged.AddHandler(UpdateIoBIsSetUp);

                // Set up the fields for the IO Messages and subscribe to their value changed events
                m_atHomeInInputA = fieldViewModelFactory.Create(m_node, ParameterKeys.AT_HOME_IN_400, "Input A");
                // Each of these parameters supplies a separate field per input, and the torque and
                // motion limit parameters also carry "Not Input" fields for the inverted sense,
                // giving nine fields per input that GetInputWarning reads.
                m_atHomeInInputB = fieldViewModelFactory.Create(m_node, ParameterKeys.AT_HOME_IN_400, "Input B");
                m_trqLimPosInInputA = fieldViewModelFactory.Create(m_node, ParameterKeys.TRQ_LIM_POS_IN_401, "Input A");
                m_trqLimPosInInputB = fieldViewModelFactory.Create(m_node, ParameterKeys.TRQ_LIM_POS_IN_401, "Input B");
                m_trqLimNegInInputA = fieldViewModelFactory.Create(m_node, ParameterKeys.TRQ_LIM_NEG_IN_402, "Input A");
                m_trqLimNegInInputB = fieldViewModelFactory.Create(m_node, ParameterKeys.TRQ_LIM_NEG_IN_402, "Input B");
                m_trqLimPosInInputANot = fieldViewModelFactory.Create(m_node, ParameterKeys.TRQ_LIM_POS_IN_401, "Not Input A");
                m_trqLimPosInInputBNot = fieldViewModelFactory.Create(m_node, ParameterKeys.TRQ_LIM_POS_IN_401, "Not Input B");
                m_trqLimNegInInputANot = fieldViewModelFactory.Create(m_node, ParameterKeys.TRQ_LIM_NEG_IN_402, "Not Input A");
                m_trqLimNegInInputBNot = fieldViewModelFactory.Create(m_node, ParameterKeys.TRQ_LIM_NEG_IN_402, "Not Input B");
                m_inLimPosInInputA = fieldViewModelFactory.Create(m_node, ParameterKeys.IN_LIM_POS_IN_403, "Input A");
                m_inLimPosInInputB = fieldViewModelFactory.Create(m_node, ParameterKeys.IN_LIM_POS_IN_403, "Input B");
                m_inLimNegInInputA = fieldViewModelFactory.Create(m_node, ParameterKeys.IN_LIM_NEG_IN_404, "Input A");
                m_inLimNegInInputB = fieldViewModelFactory.Create(m_node, ParameterKeys.IN_LIM_NEG_IN_404, "Input B");
                m_inLimPosInInputANot = fieldViewModelFactory.Create(m_node, ParameterKeys.IN_LIM_POS_IN_403, "Not Input A");
                m_inLimPosInInputBNot = fieldViewModelFactory.Create(m_node, ParameterKeys.IN_LIM_POS_IN_403, "Not Input B");
                m_inLimNegInInputANot = fieldViewModelFactory.Create(m_node, ParameterKeys.IN_LIM_NEG_IN_404, "Not Input A");
                m_inLimNegInInputBNot = fieldViewModelFactory.Create(m_node, ParameterKeys.IN_LIM_NEG_IN_404, "Not Input B");

                // Input A's message listens to input actions plus all nine of its own fields, so a
                // change to any of them rebuilds the text.
                m_inputActions.ValueChanged.AddHandler(UpdateIoAMessage);
                m_atHomeInInputA.ValueChanged.AddHandler(UpdateIoAMessage);
                m_trqLimPosInInputA.ValueChanged.AddHandler(UpdateIoAMessage);
                m_trqLimNegInInputA.ValueChanged.AddHandler(UpdateIoAMessage);
                m_trqLimPosInInputANot.ValueChanged.AddHandler(UpdateIoAMessage);
                m_trqLimNegInInputANot.ValueChanged.AddHandler(UpdateIoAMessage);
                m_inLimPosInInputA.ValueChanged.AddHandler(UpdateIoAMessage);
                m_inLimNegInInputA.ValueChanged.AddHandler(UpdateIoAMessage);
                m_inLimPosInInputANot.ValueChanged.AddHandler(UpdateIoAMessage);
                m_inLimNegInInputANot.ValueChanged.AddHandler(UpdateIoAMessage);

                // The same set for Input B; a change to input actions therefore rebuilds both
                // messages.
                m_inputActions.ValueChanged.AddHandler(UpdateIoBMessage);
                m_atHomeInInputB.ValueChanged.AddHandler(UpdateIoBMessage);
                m_trqLimPosInInputB.ValueChanged.AddHandler(UpdateIoBMessage);
                m_trqLimNegInInputB.ValueChanged.AddHandler(UpdateIoBMessage);
                m_trqLimPosInInputBNot.ValueChanged.AddHandler(UpdateIoBMessage);
                m_trqLimNegInInputBNot.ValueChanged.AddHandler(UpdateIoBMessage);
                m_inLimPosInInputB.ValueChanged.AddHandler(UpdateIoBMessage);
                m_inLimNegInInputB.ValueChanged.AddHandler(UpdateIoBMessage);
                m_inLimPosInInputBNot.ValueChanged.AddHandler(UpdateIoBMessage);
                m_inLimNegInInputBNot.ValueChanged.AddHandler(UpdateIoBMessage);

                // Determine initial input labels.
                UpdateInputLabels(this, EventArgs.Empty);
                // The initial updates run only after every field exists, since BuildIoMessage
                // reads the input-actions value and the limit and at-home fields.
                UpdateIoAIsSetUp(this, EventArgs.Empty);
                UpdateIoBIsSetUp(this, EventArgs.Empty);
                UpdateIoAMessage(this, EventArgs.Empty);
                UpdateIoBMessage(this, EventArgs.Empty);
            }   
        }
        #endregion

        #region ObservableObject Implementation

        /// <summary>
        /// Guarded by IsDisposed so a repeated call does nothing; base disposal runs before this
        /// class releases its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);

                // A null node means nothing was created or subscribed, so there is nothing to
                // release.
                if (disposing && m_node != null)
                {
                    // Unsubscribe from ValueChanged events.
                    m_opMode?.ValueChanged.RemoveHandler(UpdateInputLabels);
                    // Handlers are removed before the view models are disposed, using the same
                    // field and handler pairs as the constructor, including the four on
                    // m_inputActions.
                    m_dirInputReverse?.ValueChanged.RemoveHandler(UpdateInputLabels);
                    m_inAViewModel?.ValueChanged.RemoveHandler(UpdateIoA);
                    m_inBViewModel?.ValueChanged.RemoveHandler(UpdateIoB);
                    m_inputActions?.ValueChanged.RemoveHandler(UpdateIoAIsSetUp);
                    m_inputActions?.ValueChanged.RemoveHandler(UpdateIoBIsSetUp);
                    m_inputActions?.ValueChanged.RemoveHandler(UpdateIoAMessage);
                    m_atHomeInInputA?.ValueChanged.RemoveHandler(UpdateIoAMessage);
                    m_trqLimPosInInputA?.ValueChanged.RemoveHandler(UpdateIoAMessage);
                    m_trqLimNegInInputA?.ValueChanged.RemoveHandler(UpdateIoAMessage);
                    m_trqLimPosInInputANot?.ValueChanged.RemoveHandler(UpdateIoAMessage);
                    m_trqLimNegInInputANot?.ValueChanged.RemoveHandler(UpdateIoAMessage);
                    m_inLimPosInInputA?.ValueChanged.RemoveHandler(UpdateIoAMessage);
                    m_inLimNegInInputA?.ValueChanged.RemoveHandler(UpdateIoAMessage);
                    m_inLimPosInInputANot?.ValueChanged.RemoveHandler(UpdateIoAMessage);
                    m_inLimNegInInputANot?.ValueChanged.RemoveHandler(UpdateIoAMessage);
                    m_inputActions?.ValueChanged.RemoveHandler(UpdateIoBMessage);
                    m_atHomeInInputB?.ValueChanged.RemoveHandler(UpdateIoBMessage);
                    m_trqLimPosInInputB?.ValueChanged.RemoveHandler(UpdateIoBMessage);
                    m_trqLimNegInInputB?.ValueChanged.RemoveHandler(UpdateIoBMessage);
                    m_trqLimPosInInputBNot?.ValueChanged.RemoveHandler(UpdateIoBMessage);
                    m_trqLimNegInInputBNot?.ValueChanged.RemoveHandler(UpdateIoBMessage);
                    m_inLimPosInInputB?.ValueChanged.RemoveHandler(UpdateIoBMessage);
                    m_inLimNegInInputB?.ValueChanged.RemoveHandler(UpdateIoBMessage);
                    m_inLimPosInInputBNot?.ValueChanged.RemoveHandler(UpdateIoBMessage);
                    m_inLimNegInInputBNot?.ValueChanged.RemoveHandler(UpdateIoBMessage);

                    // Dispose of 'owned' objects.
                    m_inAViewModel?.Dispose();
                    m_inBViewModel?.Dispose();
                    m_inputActions?.Dispose();
                    // Only the factory-created view models are disposed; m_opMode and
                    // m_dirInputReverse were obtained from the node with TryGetField and are only
                    // unsubscribed.
                    m_atHomeInInputA?.Dispose();
                    m_atHomeInInputB?.Dispose();
                    m_trqLimPosInInputA?.Dispose();
                    m_trqLimPosInInputB?.Dispose();
                    m_trqLimNegInInputA?.Dispose();
                    m_trqLimNegInInputB?.Dispose();
                    m_trqLimPosInInputANot?.Dispose();
                    m_trqLimPosInInputBNot?.Dispose();
                    m_trqLimNegInInputANot?.Dispose();
                    m_trqLimNegInInputBNot?.Dispose();
                    m_inLimPosInInputA?.Dispose();
                    m_inLimPosInInputB?.Dispose();
                    m_inLimNegInInputA?.Dispose();
                    m_inLimNegInInputB?.Dispose();
                    m_inLimPosInInputANot?.Dispose();
                    m_inLimPosInInputBNot?.Dispose();
                    m_inLimNegInInputANot?.Dispose();
                    m_inLimNegInInputBNot?.Dispose();
                }
            }
        }
        #endregion

        #region Private implementation
        // NAMING NOTICE: Neither name perfectly reflects the meaning of either input since they can be used 
        // in _many_ ways; they are simply named in the same way they are named in the user manual.
        private const string ClockwiseStr = "CW";
        /// <summary>
        /// Used both in the Dir label and in limit directions, where the positive field maps to CCW
        /// and the negative to CW.
        /// </summary>
        private const string CounterClockwiseStr = "CCW";
        private const string BothDirectionsStr = "CW & CCW";
        private const string OnStr = "on";
        private const string OffStr = "off";
        /// <summary>
        /// Shown in a message when no direction field is set for a limit function.
        /// </summary>
        private const string NotFoundStr = "NOT FOUND";

        private readonly INode m_node;
        private readonly IFieldVM m_inAViewModel;
        private readonly IFieldVM m_inBViewModel;
        /// <summary>
        /// The input-actions parameter whose hex value packs Input A's function bits in the low
        /// word and Input B's in the high word.
        /// </summary>
        private readonly IParameterVM m_inputActions;
        private readonly IParamField m_opMode; // When not null, lets us know which homing mode is being used and what input names to use
        /// <summary>
        /// Read only when the homing mode is DirAndStep, where zero selects CCW in Input A's label.
        /// </summary>
        private readonly IParamField m_dirInputReverse;
        private readonly IFieldVM m_atHomeInInputA;
        private readonly IFieldVM m_atHomeInInputB;
        private readonly IFieldVM m_trqLimPosInInputA;
        private readonly IFieldVM m_trqLimPosInInputB;
        private readonly IFieldVM m_trqLimNegInInputA;
        private readonly IFieldVM m_trqLimNegInInputB;
        private readonly IFieldVM m_trqLimPosInInputANot;
        private readonly IFieldVM m_trqLimPosInInputBNot;
        private readonly IFieldVM m_trqLimNegInInputANot;
        private readonly IFieldVM m_trqLimNegInInputBNot;
        private readonly IFieldVM m_inLimPosInInputA;
        private readonly IFieldVM m_inLimPosInInputB;
        private readonly IFieldVM m_inLimNegInInputA;
        private readonly IFieldVM m_inLimNegInInputB;
        private readonly IFieldVM m_inLimPosInInputANot;
        private readonly IFieldVM m_inLimPosInInputBNot;
        private readonly IFieldVM m_inLimNegInInputANot;
        private readonly IFieldVM m_inLimNegInInputBNot;

        /// <summary>
        /// Backing fields written through SetProperty by the property setters; the messages stay
        /// null until the first update.
        /// </summary>
        private bool m_inputAIsSetup;
        private bool m_inputBIsSetup;
        private string m_inputAMessage;
        private string m_ioBMessage;

        /// <summary>
        /// Updates the labels for inputs A and B to reflect what the input executes in the current operating mode.
        /// Passed as a reference to events. Raises the PropertyChanged event, causing the view and binding objects
        /// to also be update.
        /// </summary>
        private void UpdateInputLabels(object sender, EventArgs e)
        {
            // With no node the labels keep their values, but the three notifications below are
            // still raised.
            if (m_node != null)
            {
                // A null m_opMode makes the lifted comparison false, so the generic labels are
                // used.
                if (m_opMode?.Value == (uint)HomingModeEnum.Quad)
                {
                    IoALabel  = "Quad-A";
                    IoBLabel = "Quad-B";
                }
                else if (m_opMode?.Value == (uint)HomingModeEnum.DirAndStep)
                {
                    // Example: with mode DirAndStep and DirInputReverse at 0, Input A is labelled
                    // "Dir (CCW)"; any other value gives "Dir (CW)", and a missing field gives
                    // plain "Dir".
                    IoALabel = m_dirInputReverse != null ? $"Dir ({(m_dirInputReverse.Value == 0 ? CounterClockwiseStr : ClockwiseStr)})" : "Dir";
                    IoBLabel = "Step";
                }
                else
                {
                    IoALabel = "Input A";
                    IoBLabel = "Input B";
                }
            }
            // Raised by hand because the label setters are plain auto-properties; SwCommandMode is
            // included because it also derives from m_opMode.
            OnPropertyChanged(nameof(IoALabel));
            OnPropertyChanged(nameof(IoBLabel));
            OnPropertyChanged(nameof(SwCommandMode));
        }

       // Determines whether the connected device is in software command mode
        public bool SwCommandMode => m_opMode?.Value == (uint)OpModeEnum.SoftwareCommandedPosition;
        #endregion
    }

    #region Supporting Enums
    /// <summary>
    /// Values compared against the node's homing operational mode field in UpdateInputLabels; any
    /// other mode value falls back to the generic input labels.
    /// </summary>
    public enum HomingModeEnum
    {
        DirAndStep = 11,
        Quad = 13
    }
    #endregion
}
