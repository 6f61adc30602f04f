/*
 * Mirrors a motor node's two inputs for the view: it reads their live on/off state, renames them
 * for the operating mode, and turns the node's input-action bits plus its homing, torque-limit and
 * motion-limit settings into one plain message per input. The constructor fetches every field,
 * hooks ValueChanged on each one, and then runs each handler once so that every property is filled
 * before any change arrives. Later changes flow back through those handlers, which set properties
 * that raise PropertyChanged. Dispose undoes each hook and disposes the field view models built by
 * the factories.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    ///     Create a View to show the user which inputs of a node are
    ///     stimulated by events, like Input A On, Load Torque Limit CCW, etc.
    /// </summary>
    internal class InputStatusControl : ObservableObject, IRebindToActiveNode, IDisposable, IIoStatusControl
    {
        #region Private/Internal Members

        /// <summary>
        /// Direction words for labels and messages. GetDirectionAndPolarity maps a positive-side
        /// field to CCW and a negative-side field to CW.
        /// </summary>
        private const string CLOCKWISE_STR = "CW";
        private const string COUNTERCLOCKWISE_STR = "CCW";
        private const string BOTH_DIRECTIONS_STR = "CW & CCW";
        private const string ON_STR = "on";
        private const string OFF_STR = "off";
        /// <summary>
        /// Shown for both direction and polarity when none of the on fields or Not fields of a
        /// torque or motion limit set is true.
        /// </summary>
        private const string NOT_FOUND_STR = "NOT FOUND";

        /// <summary>
        /// Null when there is no active node. The constructor then skips all setup and every field
        /// below stays null, which is why Dispose and several getters check for null.
        /// </summary>
        private readonly INode m_node;

        /// <summary>
        /// Live state of the two inputs; their ValueBool drives IoA and IoB.
        /// </summary>
        private readonly IFieldVM m_inAViewModel;
        private readonly IFieldVM m_inBViewModel;
        /// <summary>
        /// Input-action setting, read as hex text. Its set bits choose which actions each input
        /// performs, and they drive both the set-up flags and the messages.
        /// </summary>
        private readonly IParameterVM m_inputActions;

        /// <summary>
        /// Looked up with TryGetField, so these may stay null when the node lacks the field; every
        /// use therefore goes through a null check.
        /// </summary>
        private readonly IParamField m_opMode;
        private readonly IParamField m_dirInputReverse;

        /// <summary>
        /// Homing polarity per input: true means home is signalled when the input turns on, and
        /// false means when it turns off.
        /// </summary>
        private readonly IFieldVM m_atHomeInInputA;
        private readonly IFieldVM m_atHomeInInputB;

        /// <summary>
        /// Plain fields mean the limit applies while the input is on, and the Not fields mean while
        /// it is off. Pos and Neg choose the direction side.
        /// </summary>
        private readonly IFieldVM m_trqLimPosInInputA;
        private readonly IFieldVM m_trqLimPosInInputB;
        private readonly IFieldVM m_trqLimNegInInputA;
        private readonly IFieldVM m_trqLimNegInInputB;
        private readonly IFieldVM m_trqLimPosInInputANot;
        private readonly IFieldVM m_trqLimPosInInputBNot;
        private readonly IFieldVM m_trqLimNegInInputANot;
        private readonly IFieldVM m_trqLimNegInInputBNot;

        /// <summary>
        /// Same on/off and Pos/Neg layout as the torque fields, applied to motion end limits.
        /// </summary>
        private readonly IFieldVM m_inLimPosInInputA;
        private readonly IFieldVM m_inLimPosInInputB;
        private readonly IFieldVM m_inLimNegInInputA;
        private readonly IFieldVM m_inLimNegInInputB;
        private readonly IFieldVM m_inLimPosInInputANot;
        private readonly IFieldVM m_inLimPosInInputBNot;
        private readonly IFieldVM m_inLimNegInInputANot;
        private readonly IFieldVM m_inLimNegInInputBNot;

        /// <summary>
        /// Backing fields for IoAIsSetUp and IoBIsSetUp, written through SetProperty so that only
        /// real changes notify.
        /// </summary>
        private bool m_inputAIsSetup;
        private bool m_inputBIsSetup;

        /// <summary>
        /// Backing fields for the message properties; they stay null when there is no node.
        /// </summary>
        private string m_inputAMessage;
        private string m_ioBMessage;

        /// <summary>
        /// Guards Dispose so that a second call does nothing.
        /// </summary>
        private bool m_disposed;

        #endregion Private/Internal Members

        #region Constructors

        /// <summary>
        /// Binds to the network tree's active node and the shared factories. The internal
        /// constructor takes these as arguments, so another node or other factories can be
        /// supplied.
        /// </summary>
        public InputStatusControl()
            : this(
                ClearView.Instance.NetworkTree.ActiveNode,
                ParamVMFactory.Instance,
                FieldVMFactory.Instance)
        { }

        internal InputStatusControl(INode node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory)
        {
            m_node = node;

            if (m_node is not null)
            {
                // A field the node lacks leaves its out value null, and the ?. on the next two
                // lines keeps the hookup from failing then. Both fields feed Labels_ValueChanged
                // because the labels depend on the mode and on direction reversal.
                m_node.TryGetField(ParameterKeys.ConfigApp, "Mode", out m_opMode);
                m_node.TryGetField(ParameterKeys.ConfigApp, "DirInputReverse", out m_dirInputReverse);
                m_opMode?.ValueChanged.AddHandler(Labels_ValueChanged);
                m_dirInputReverse?.ValueChanged.AddHandler(Labels_ValueChanged);

                // Create IO Field ViewModels
                m_inAViewModel = fieldVmFactory.Create(m_node, ParameterKeys.Status1Rt, "InA");
                m_inBViewModel = fieldVmFactory.Create(m_node, ParameterKeys.Status1Rt, "InB");

                // These handlers only raise PropertyChanged for IoA and IoB, whose getters read
                // the value live.
                m_inAViewModel.ValueChanged.AddHandler(IoA_ValueChanged);
                m_inBViewModel.ValueChanged.AddHandler(IoB_ValueChanged);

                //  Input Actions
                (_, m_inputActions) = paramVmFactory.TryCreate(m_node, ParameterKeys.InputActions, ParamNameFormat.DisplayLong);
                // The same input-action value feeds both set-up flags here and both messages
                // below, so one change refreshes all four.
                m_inputActions.ValueChanged.AddHandler(UpdateIoAIsSetUp);
                m_inputActions.ValueChanged.AddHandler(UpdateIoBIsSetUp);

                // At Home
                m_atHomeInInputA = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatAtHome, "Input A");
                m_atHomeInInputB = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatAtHome, "Input B");

                // Torque Limit Pos/Neg when input on/off
                m_trqLimPosInInputA = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatPosTorqueFoldback, "Input A");
                m_trqLimPosInInputB = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatPosTorqueFoldback, "Input B");
                m_trqLimNegInInputA = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatNegTorqueFoldback, "Input A");
                m_trqLimNegInInputB = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatNegTorqueFoldback, "Input B");
                m_trqLimPosInInputANot = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatPosTorqueFoldback, "Not Input A");
                m_trqLimPosInInputBNot = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatPosTorqueFoldback, "Not Input B");
                m_trqLimNegInInputANot = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatNegTorqueFoldback, "Not Input A");
                m_trqLimNegInInputBNot = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatNegTorqueFoldback, "Not Input B");

                // Limit CW/CCW Motion when input on/off
                m_inLimPosInInputA = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatInPosLimit, "Input A");
                m_inLimPosInInputB = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatInPosLimit, "Input B");
                m_inLimNegInInputA = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatInNegLimit, "Input A");
                m_inLimNegInInputB = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatInNegLimit, "Input B");
                m_inLimPosInInputANot = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatInPosLimit, "Not Input A");
                m_inLimPosInInputBNot = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatInPosLimit, "Not Input B");
                m_inLimNegInInputANot = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatInNegLimit, "Not Input A");
                m_inLimNegInInputBNot = fieldVmFactory.Create(m_node, ParameterKeys.XpsFeatInNegLimit, "Not Input B");

                // Input A Message
                m_inputActions.ValueChanged.AddHandler(IoAMessage_ValueChanged);
                // A change to any Input A homing, torque or motion field also rebuilds the
                // message, since each one alters its wording; the same holds for Input B below.
                m_atHomeInInputA.ValueChanged.AddHandler(IoAMessage_ValueChanged);

                m_trqLimPosInInputA.ValueChanged.AddHandler(IoAMessage_ValueChanged);
                m_trqLimNegInInputA.ValueChanged.AddHandler(IoAMessage_ValueChanged);
                m_trqLimPosInInputANot.ValueChanged.AddHandler(IoAMessage_ValueChanged);
                m_trqLimNegInInputANot.ValueChanged.AddHandler(IoAMessage_ValueChanged);

                m_inLimPosInInputA.ValueChanged.AddHandler(IoAMessage_ValueChanged);
                m_inLimNegInInputA.ValueChanged.AddHandler(IoAMessage_ValueChanged);
                m_inLimPosInInputANot.ValueChanged.AddHandler(IoAMessage_ValueChanged);
                m_inLimNegInInputANot.ValueChanged.AddHandler(IoAMessage_ValueChanged);

                // Input B Message
                m_inputActions.ValueChanged.AddHandler(IoBMessage_ValueChanged);
                m_atHomeInInputB.ValueChanged.AddHandler(IoBMessage_ValueChanged);

                m_trqLimPosInInputB.ValueChanged.AddHandler(IoBMessage_ValueChanged);
                m_trqLimNegInInputB.ValueChanged.AddHandler(IoBMessage_ValueChanged);
                m_trqLimPosInInputBNot.ValueChanged.AddHandler(IoBMessage_ValueChanged);
                m_trqLimNegInInputBNot.ValueChanged.AddHandler(IoBMessage_ValueChanged);

                m_inLimPosInInputB.ValueChanged.AddHandler(IoBMessage_ValueChanged);
                m_inLimNegInInputB.ValueChanged.AddHandler(IoBMessage_ValueChanged);
                m_inLimPosInInputBNot.ValueChanged.AddHandler(IoBMessage_ValueChanged);
                m_inLimNegInInputBNot.ValueChanged.AddHandler(IoBMessage_ValueChanged);

                // Initialize
                Labels_ValueChanged(this, EventArgs.Empty);

                // The handlers only run on later changes, so each is called once here to fill the
                // labels, flags and messages before the view first reads them.
                UpdateIoAIsSetUp(this, EventArgs.Empty);
                UpdateIoBIsSetUp(this, EventArgs.Empty);

                IoAMessage_ValueChanged(this, EventArgs.Empty);
                IoBMessage_ValueChanged(this, EventArgs.Empty);
            }
        }

        #endregion Constructors

        #region IIoStatusControl Members

        /// <summary>
        /// The defaults stay when there is no node or when the mode is neither clock-and-direction
        /// nor step-and-direction. The setter raises nothing, so Labels_ValueChanged notifies by
        /// hand.
        /// </summary>
        public string IoALabel { get; private set; } = "Input A";

        public string IoBLabel { get; private set; } = "Input B";

        /// <summary>
        /// Builds a new list on every read.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes =>
            new List<cliNodeIds> { cliNodeIds.NODEID_CS, cliNodeIds.NODEID_CP, cliNodeIds.NODEID_IP };

        /// <summary>
        /// False when there is no node, since the view model is then null.
        /// </summary>
        public bool IoA => m_inAViewModel is not null && m_inAViewModel.ValueBool;

        private void IoA_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(IoA));
        }

        public bool IoAIsSetUp
        {
            get => m_inputAIsSetup;
            private set => SetProperty(ref m_inputAIsSetup, value);
        }

        /// <summary>
        /// Any nonzero action bit of Input A (the low 16) counts as set up. Text that fails hex
        /// parsing reads as 0 and clears the flag.
        /// </summary>
        private void UpdateIoAIsSetUp(object sender, EventArgs e)
        {
            if (m_inputActions is not null)
            {
                IoAIsSetUp = (ConvertIoValue(m_inputActions.Value) & 0xFFFF) != 0;
            }
        }

        public string IoAMessage
        {
            get => m_inputAMessage;
            private set => SetProperty(ref m_inputAMessage, value);
        }

        public void IoAMessage_ValueChanged(object sender, EventArgs e)
        {
            // Passing true selects Input A's bits and fields; IoBMessage_ValueChanged passes
            // false.
            IoAMessage = BuildIoMessage(true);
        }

        public bool IoB => m_inBViewModel is not null && m_inBViewModel.ValueBool;

        private void IoB_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(IoB));
        }

        public bool IoBIsSetUp
        {
            get => m_inputBIsSetup;
            private set => SetProperty(ref m_inputBIsSetup, value);
        }

        /// <summary>
        /// Reads the same action value as UpdateIoAIsSetUp, here Input B's bits (the high 16).
        /// </summary>
        private void UpdateIoBIsSetUp(object sender, EventArgs e)
        {
            if (m_inputActions is not null)
            {
                IoBIsSetUp = (ConvertIoValue(m_inputActions.Value) >> 16) != 0;
            }
        }

        /// <summary>
        /// Parses the register's "0x"-prefixed hex text with the invariant culture, Input A's bits
        /// in the low 16 and Input B's in the high 16, and falls back to 0 on failure. For example,
        /// "0x0000001A" gives 26, "0x00010000" gives 65536, and "zz" gives 0.
        /// </summary>
        private static int ConvertIoValue(string value)
        {
            int val = default;

            if (int.TryParse(value?.Replace("0x", string.Empty), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int intVal))
            {
                val = intVal;
            }

            return val;
        }

        public string IoBMessage
        {
            get => m_ioBMessage;
            private set => SetProperty(ref m_ioBMessage, value);
        }

        public void IoBMessage_ValueChanged(object sender, EventArgs e)
        {
            IoBMessage = BuildIoMessage(false);
        }

        /// <summary>
        /// Returns a fixed "not set" sentence when the selected action bits are zero. Otherwise it
        /// returns one line per set bit that has a known action, joined by newlines. If every set
        /// bit maps to an empty warning, the result is an empty string, not the "not set" text.
        /// </summary>
        private string BuildIoMessage(bool forInputA)
        {
            var sb = new StringBuilder();
            // The action value is parsed afresh on every rebuild, so the message always reflects
            // the current setting.
            int input = ConvertIoValue(m_inputActions.Value);

            ushort actions = (ushort)(forInputA ? input & 0xFFFF : input >> 16);

            if (actions == 0)
            {
                return $"{(forInputA ? "Input A" : "Input B")} not set to control anything";
            }

            // Walks bits 0 to 15, starting from the lowest. For example, actions 0x0005 matches
            // masks 0x0001 and 0x0004, so GetInputWarning runs for bits 0 and 2. After the last
            // pass the doubled mask no longer fits a ushort and wraps to 0, which has no effect
            // because the loop has ended.
            ushort bitMask = 0x0001;
            for (int i = 0; i < 16; i++)
            {
                // Is it set?
                if ((actions & bitMask) != 0)
                {
                    // Build the message for this action
                    string message = GetInputWarning(forInputA, i);

                    // Make sure there is a message (different scenarios shouldn't get covered here)
                    if (string.IsNullOrWhiteSpace(message))
                    {
                        continue;
                    }

                    // A newline goes only between messages, so skipped bits never leave blank
                    // lines.
                    if (sb.Length > 0)
                    {
                        _ = sb.Append('\n');
                    }
                    _ = sb.Append(message);
                }
                bitMask *= 2;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Treats the bit index as an InputFunctionBits value and maps it to a sentence. Indexes with no
        /// case return an empty string, which BuildIoMessage skips. Only the homing and limit cases
        /// read the per-input fields that forInputA selects.
        /// </summary>
        private string GetInputWarning(bool forInputA, int bitNum)
        {
            switch ((InputFunctionBits)bitNum)
            {
                case InputFunctionBits.DisableOnInput:
                case InputFunctionBits.UserProgram1:
                case InputFunctionBits.UserProgram2:
                    return "The effect of this input has been user-programmed";
                case InputFunctionBits.StepMoveRequest:
                    return "Start a triggered-type move when Input turns on";
                case InputFunctionBits.ClearMove:
                    return "Stop motor when Input turns off";
                case InputFunctionBits.AtHome:
                    // The wording follows the chosen input's homing field: on when true, off when
                    // false.
                    return $"Signal home position when Input turns {(forInputA ? m_atHomeInInputA : m_atHomeInInputB).ValueBool switch { true => ON_STR, false => OFF_STR }}";
                // Each input has its own four torque fields. They are passed as positive,
                // negative, Not positive and Not negative, in that order, because
                // GetDirectionAndPolarity relies on that order.
                case InputFunctionBits.TorqueLimitedByInput:
                    {
                        (string direction, string polarity) = forInputA
                            ? GetDirectionAndPolarity(m_trqLimPosInInputA, m_trqLimNegInInputA,
                                m_trqLimPosInInputANot, m_trqLimNegInInputANot)
                            : GetDirectionAndPolarity(m_trqLimPosInInputB, m_trqLimNegInInputB,
                                m_trqLimPosInInputBNot, m_trqLimNegInInputBNot);

                        return $"Limit {direction} torque when Input turns {polarity}";
                    }
                case InputFunctionBits.LimitMotionByInput:
                    {
                        (string direction, string polarity) = forInputA
                            ? GetDirectionAndPolarity(m_inLimPosInInputA, m_inLimNegInInputA,
                                m_inLimPosInInputANot, m_inLimNegInInputANot)
                            : GetDirectionAndPolarity(m_inLimPosInInputB, m_inLimNegInInputB,
                                m_inLimPosInInputBNot, m_inLimNegInInputBNot);

                        return $"Limit {direction} motion when Input turns {polarity}";
                    }
            }

            return string.Empty;
        }

        /// <summary>
        /// The on fields are checked first, so any on field that is set hides the Not fields. When
        /// both fields of a pair are set the result is CW &amp; CCW; only the positive one gives
        /// CCW, and only the negative one gives CW. For example, posInput false and negInput true
        /// give (CW, on), so the torque message reads "Limit CW torque when Input turns on". With
        /// all four false, both parts stay NOT FOUND.
        /// </summary>
        private static (string direction, string polarity) GetDirectionAndPolarity(
            IFieldVM posInput,
            IFieldVM negInput,
            IFieldVM posInputNot,
            IFieldVM negInputNot)
        {
            string direction = NOT_FOUND_STR;
            string polarity = NOT_FOUND_STR;
            if (posInput.ValueBool || negInput.ValueBool)
            {
                polarity = ON_STR;
                if (posInput.ValueBool && negInput.ValueBool)
                {
                    direction = BOTH_DIRECTIONS_STR;
                }
                else
                {
                    direction = posInput.ValueBool ? COUNTERCLOCKWISE_STR : CLOCKWISE_STR;
                }
            }
            else if (posInputNot.ValueBool || negInputNot.ValueBool)
            {
                polarity = OFF_STR;
                if (posInputNot.ValueBool && negInputNot.ValueBool)
                {
                    direction = BOTH_DIRECTIONS_STR;
                }
                else
                {
                    direction = posInputNot.ValueBool ? COUNTERCLOCKWISE_STR : CLOCKWISE_STR;
                }
            }

            return (direction, polarity);
        }

        /// <summary>
        /// Runs on mode or direction-reversal changes and once at construction. With no node the
        /// labels keep their values, but the three notifications still fire.
        /// </summary>
        private void Labels_ValueChanged(object sender, EventArgs e)
        {
            // Need to set things to different values!
            if (m_node is not null)
            {
                // Mode Pulse
                if (m_opMode?.Value == (uint)OperatingMode.StepAndDirection)
                {
                    IoALabel = "Quad-A";
                    IoBLabel = "Quad-B";
                }
                else if (m_opMode?.Value == (uint)OperatingMode.StepAndDirection)
                {
                    // Shows Dir (CCW) when the reverse setting is 0, Dir (CW) for any other value,
                    // and plain Dir when the node has no such field.
                    IoALabel = m_dirInputReverse?.Value is not null ? $"Dir ({(m_dirInputReverse.Value == 0 ? COUNTERCLOCKWISE_STR : CLOCKWISE_STR)})" : "Dir";

                    IoBLabel = "Step";
                }
                else
                {
                    IoALabel = "Input A";
                    IoBLabel = "Input B";
                }
            }

            // Raised by hand because the label setters do not notify and SwCommandMode is computed
            // from the mode field.
            OnPropertyChanged(nameof(IoALabel));
            OnPropertyChanged(nameof(IoBLabel));
            OnPropertyChanged(nameof(SwCommandMode));
        }

        /// <summary>
        /// False when the mode field is absent, since null never equals SoftwareCommand.
        /// </summary>
        public bool SwCommandMode => (OperatingMode?)m_opMode?.Value == OperatingMode.SoftwareCommand;

        /// <summary>
        /// Overrides are never reported: these properties always return false and None.
        /// </summary>
        public bool InputAOverrideActive => false;

        public bool InputBOverrideActive => false;

        public InputStimFilter InputAOverrideState => InputStimFilter.None;

        public InputStimFilter InputBOverrideState => InputStimFilter.None;

        #endregion IIoStatusControl Members

        #region IDisposable Members

        /// <summary>
        /// Removes every handler added in the constructor, then disposes the view models built by
        /// the factories, so each new subscription needs a matching removal here. The mode and
        /// reversal fields come from TryGetField and are only unhooked, not disposed. The ?. covers
        /// fields left null when there is no node.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_opMode?.ValueChanged.RemoveHandler(Labels_ValueChanged);
                    m_dirInputReverse?.ValueChanged.RemoveHandler(Labels_ValueChanged);

                    m_inAViewModel?.ValueChanged.RemoveHandler(IoA_ValueChanged);
                    m_inBViewModel?.ValueChanged.RemoveHandler(IoB_ValueChanged);

                    m_inputActions?.ValueChanged.RemoveHandler(UpdateIoAIsSetUp);
                    m_inputActions?.ValueChanged.RemoveHandler(UpdateIoBIsSetUp);

                    m_inputActions?.ValueChanged.RemoveHandler(IoAMessage_ValueChanged);
                    m_atHomeInInputA?.ValueChanged.RemoveHandler(IoAMessage_ValueChanged);

                    m_trqLimPosInInputA?.ValueChanged.RemoveHandler(IoAMessage_ValueChanged);
                    m_trqLimNegInInputA?.ValueChanged.RemoveHandler(IoAMessage_ValueChanged);
                    m_trqLimPosInInputANot?.ValueChanged.RemoveHandler(IoAMessage_ValueChanged);
                    m_trqLimNegInInputANot?.ValueChanged.RemoveHandler(IoAMessage_ValueChanged);

                    m_inLimPosInInputA?.ValueChanged.RemoveHandler(IoAMessage_ValueChanged);
                    m_inLimNegInInputA?.ValueChanged.RemoveHandler(IoAMessage_ValueChanged);
                    m_inLimPosInInputANot?.ValueChanged.RemoveHandler(IoAMessage_ValueChanged);
                    m_inLimNegInInputANot?.ValueChanged.RemoveHandler(IoAMessage_ValueChanged);

                    m_inputActions?.ValueChanged.RemoveHandler(IoBMessage_ValueChanged);
                    m_atHomeInInputB?.ValueChanged.RemoveHandler(IoBMessage_ValueChanged);

                    m_trqLimPosInInputB?.ValueChanged.RemoveHandler(IoBMessage_ValueChanged);
                    m_trqLimNegInInputB?.ValueChanged.RemoveHandler(IoBMessage_ValueChanged);
                    m_trqLimPosInInputBNot?.ValueChanged.RemoveHandler(IoBMessage_ValueChanged);
                    m_trqLimNegInInputBNot?.ValueChanged.RemoveHandler(IoBMessage_ValueChanged);

                    m_inLimPosInInputB?.ValueChanged.RemoveHandler(IoBMessage_ValueChanged);
                    m_inLimNegInInputB?.ValueChanged.RemoveHandler(IoBMessage_ValueChanged);
                    m_inLimPosInInputBNot?.ValueChanged.RemoveHandler(IoBMessage_ValueChanged);
                    m_inLimNegInInputBNot?.ValueChanged.RemoveHandler(IoBMessage_ValueChanged);

                    m_inAViewModel?.Dispose();
                    m_inBViewModel?.Dispose();
                    m_inputActions?.Dispose();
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

                // Set even when disposing is false, so later calls skip the cleanup.
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // The cleanup has already run in Dispose(bool), so the runtime is told not to finalize
            // this object.
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members
    }

    internal enum InputFunctionBits
    {
        InputNotUsed = 0,
        ClearAlerts = 1,
        DisableOnInput = 2,
        EnableOnInput = 3,
        StepMoveRequest = 4,
        ClearMove = 5,
        UserProgram1 = 6,
        UserProgram2 = 7,
        UserProgram3 = 8,
        MotionComplete = 9,
        OutputATripLimitLatch = 10,
        AtHome = 11,
        TorqueLimitedByInput = 12,
        HomePositionSignal = 13, // aka TouchProbeSignal in Homing mode
        LimitMotionByInput = 14,
        OutputASetByPreDisableState = 15
    }
}
