/*
 * Presents the on/off state, direction and configured role of a drive's two digital I/O lines, A
 * and B, to a WPF view. The constructor picks the node's raw input, output, mask and override
 * fields according to whether the node is an EtherCAT or an IP-native node. It hooks their
 * ValueChanged events and then computes every derived value once. Input and output changes flow
 * through OutputA_ValueChanged and OutputB_ValueChanged into IoA, IoB and the labels. User-config
 * and homing changes flow through Setup_ValueChanged and SetupMessage_ValueChanged into the set-up
 * flags and messages. Dispose unhooks every handler the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Text;

using CommunityToolkit.Mvvm.ComponentModel;

using sFndCLIWrapper;

using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Most public values are read live from node fields on each get, so a binding refreshes only
    /// when the matching PropertyChanged is raised by one of the handlers below.
    /// </summary>
    internal class EcIoStatusControl : ObservableObject, IRebindToActiveNode, IDisposable, IIoStatusControl
    {
        /// <summary>
        /// Stays null when constructed with a null node; every property then falls back to false or
        /// its default label.
        /// </summary>
        private readonly INode m_node;

        private readonly IFieldVM m_inAViewModel;
        private readonly IFieldVM m_inBViewModel;
        private readonly IFieldVM m_inputAOverride;
        private readonly IFieldVM m_inputBOverride;
        private readonly IParamField m_inputA;
        private readonly IParamField m_inputB;
        private readonly IParamField m_isBrakeDisabled;
        private readonly IParamField m_outputA;
        private readonly IParamField m_outputB;
        /// <summary>
        /// EtherCAT only: OutA ANDs this with the Output A value, and OutB does the same for Output
        /// B with its own mask; on IP-native nodes both masks stay null.
        /// </summary>
        private readonly IParamField m_outputAMask;
        private readonly IParamField m_outputBMask;
        /// <summary>
        /// The limit, home and interlock source fields read in Setup_ValueChanged get no handler of
        /// their own. Set-up state is recomputed only from this register's ValueChanged and from
        /// the homing method and AutoBrake handlers.
        /// </summary>
        private readonly IBitFieldParam m_inputMapReg;
        private readonly IParamField m_negLimSwitchSrcField;
        private readonly IParamField m_negLimSwitchInvertedField;
        private readonly IParamField m_posLimSwitchSrcField;
        private readonly IParamField m_posLimSwitchInvertedField;
        private readonly IParamField m_homeSensorSrcField;
        private readonly IParamField m_interlockSrcField;
        private readonly IParamField m_interlockInvertedField;
        private readonly IParamField m_autoBrakeField;
        private readonly IParameter<double> m_homingMethod;

        private bool m_inputAIsSetup;
        private bool m_inputBIsSetup;
        private string m_inputAMessage;
        private string m_inputBMessage;
        private bool m_disposed;

        /// <summary>
        /// Binds to whichever node is active in the network tree at construction time and uses the
        /// shared field view-model factory.
        /// </summary>
        public EcIoStatusControl() : this(ClearView.Instance.NetworkTree.ActiveNode, FieldVMFactory.Instance)
        {

        }

        public string IoALabel { get; private set; } = "I/O A";
        public string IoBLabel { get; private set; } = "I/O B";

        /// <summary>
        /// With a null node every field stays null and FwHasInputStim stays false, so IoA and IoB
        /// read false and the labels keep "I/O A" and "I/O B".
        /// </summary>
        internal EcIoStatusControl(INode node, IFieldVMFactory fieldVmFactory)
        {
            if (node != null)
            {
                m_node = node;

                // some information is specific to the EC node
                if (m_node is IEcNode ecNode)
                {
                    if (m_node.TryGetParamBase(ParameterKeys.FirmwareVersion, out IParameterBase paramBase)
                        && paramBase is IFirmwareVersionParam version)
                    {
                        // Chooses how InA and InB are read. For example, Complete of 9474 gives
                        // false, so InA falls back to the InA bit of the input status register
                        // instead of the Input A field.
                        FwHasInputStim = version.Complete >= 9475;
                    }
                    else
                    {
                        FwHasInputStim = false;
                    }

                    // A field that is not found leaves its member null; every later use is
                    // null-conditional, so a missing field reads as off.
                    ecNode.TryGetField(0x60FD, 0, "Input A", out m_inputA);
                    ecNode.TryGetField(0x60FD, 0, "Input B", out m_inputB);
                    ecNode.TryGetField(0x60FD, 0, "IsBrakeDisabled", out m_isBrakeDisabled);
                    ecNode.TryGetField(0x60FE, 1, "Output A", out m_outputA);
                    ecNode.TryGetField(0x60FE, 1, "Output B", out m_outputB);
                    ecNode.TryGetField(0x60FE, 2, "Output A", out m_outputAMask);
                    ecNode.TryGetField(0x60FE, 2, "Output B", out m_outputBMask);
                }
                else if (m_node is IIpNativeNode)
                {
                    // IP-native nodes always read their input fields directly and have no mask or
                    // IsBrakeDisabled field, so those members stay null here.
                    FwHasInputStim = true;
                    m_node.TryGetField(ParameterKeys.PNID_IP_STATUSWORD, "Input A", out m_inputA);
                    m_node.TryGetField(ParameterKeys.PNID_IP_STATUSWORD, "Input B", out m_inputB);
                    m_node.TryGetField(ParameterKeys.PNID_IP_CONTROLWORD, "GPOA", out m_outputA);
                    m_node.TryGetField(ParameterKeys.PNID_IP_CONTROLWORD, "GPOB", out m_outputB);
                }

                // Created for every non-null node whatever its type, so the status-register
                // fallback used by InA and InB is always subscribed.
                m_inAViewModel = fieldVmFactory.Create(m_node, ParameterKeys.Status1Rt, "InA");
                m_inBViewModel = fieldVmFactory.Create(m_node, ParameterKeys.Status1Rt, "InB");

                m_inAViewModel.ValueChanged.AddHandler(OutputA_ValueChanged);
                m_inBViewModel.ValueChanged.AddHandler(OutputB_ValueChanged);

                m_inputA?.ValueChanged.AddHandler(OutputA_ValueChanged);
                m_inputB?.ValueChanged.AddHandler(OutputB_ValueChanged);
                // Hooked to the output B handler because OutB reports this value whenever
                // AutoBrake is 1.
                m_isBrakeDisabled?.ValueChanged.AddHandler(OutputB_ValueChanged);
                m_outputA?.ValueChanged.AddHandler(OutputA_ValueChanged);
                m_outputB?.ValueChanged.AddHandler(OutputB_ValueChanged);
                m_outputAMask?.ValueChanged.AddHandler(OutputA_ValueChanged);
                m_outputBMask?.ValueChanged.AddHandler(OutputB_ValueChanged);

                (_, m_inputAOverride) = fieldVmFactory.TryCreate(m_node, ParameterKeys.InputStim, "InA Override");
                (_, m_inputBOverride) = fieldVmFactory.TryCreate(m_node, ParameterKeys.InputStim, "InB Override");

                // TryCreate can leave these null, in which case InputAOverrideState and
                // InputBOverrideState report None.
                m_inputAOverride?.ValueChanged.AddHandler(InputAOverride_ValueChanged);
                m_inputBOverride?.ValueChanged.AddHandler(InputBOverride_ValueChanged);

                // grab fields for setup messages
                m_node.TryGetBitFieldParam(ParameterKeys.InputMapReg, out m_inputMapReg);
                m_node.TryGetField(ParameterKeys.InputMapReg, "NegLimSwitchSrc", out m_negLimSwitchSrcField);
                m_node.TryGetField(ParameterKeys.InputMapReg, "NegLimSwitchSrcIsInverted", out m_negLimSwitchInvertedField);
                m_node.TryGetField(ParameterKeys.InputMapReg, "PosLimSwitchSrc", out m_posLimSwitchSrcField);
                m_node.TryGetField(ParameterKeys.InputMapReg, "PosLimSwitchSrcIsInverted", out m_posLimSwitchInvertedField);
                m_node.TryGetField(ParameterKeys.InputMapReg, "HomeSensorSrc", out m_homeSensorSrcField);
                m_node.TryGetField(ParameterKeys.InputMapReg, "InterlockSrc", out m_interlockSrcField);
                m_node.TryGetField(ParameterKeys.InputMapReg, "InterlockSrcIsInverted", out m_interlockInvertedField);
                m_node.TryGetParam(ParameterKeys.iHomingMethod, out m_homingMethod);
                // Feeds both the flag and the message, because the message warns when an input is
                // the home switch but the homing method is not a sensor method.
                m_homingMethod?.ValueChanged.AddHandler(Setup_ValueChanged);
                m_homingMethod?.ValueChanged.AddHandler(SetupMessage_ValueChanged);
                m_inputMapReg?.ValueChanged.AddHandler(Setup_ValueChanged);
                m_inputMapReg?.ValueChanged.AddHandler(SetupMessage_ValueChanged);
                m_node.TryGetField(ParameterKeys.InputMapReg, "AutoBrake", out m_autoBrakeField);
                // AutoBrake changes OutB, IoBIsSetUp and IoBMessage, so it is hooked to all three
                // handlers.
                m_autoBrakeField?.ValueChanged.AddHandler(OutputB_ValueChanged);
                m_autoBrakeField?.ValueChanged.AddHandler(Setup_ValueChanged);
                m_autoBrakeField?.ValueChanged.AddHandler(SetupMessage_ValueChanged);

                // Computes labels, set-up flags and messages once so the view shows correct values
                // before any field raises ValueChanged.
                UpdateInputLabels(this, EventArgs.Empty);
                Setup_ValueChanged(this, EventArgs.Empty);
                SetupMessage_ValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds a new list on every read.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds> { cliNodeIds.NODEID_IP_NATIVE, cliNodeIds.NODEID_EC };

        //
        // IO-A VALUES
        //
        private bool InA => FwHasInputStim ? m_inputA?.Value == 1 : m_inAViewModel?.ValueBool == true;
        /// <summary>
        /// True when either direction is active; for example, input off and output on gives true,
        /// and UpdateInputLabels then shows "Output A".
        /// </summary>
        public bool IoA => InA || OutA;

        private bool OutA
        {
            get
            {
                if (m_node is IEcNode)
                {
                    if (m_outputA != null && m_outputAMask != null)
                    {
                        // With Output A 1 and mask 1, 1 & 1 = 1 gives true; with mask 0 the result
                        // is 0 and the line reads as off.
                        return (m_outputA.Value & m_outputAMask.Value) == 1;
                    }
                }
                else if (m_node is IIpNativeNode)
                {
                    return m_outputA?.Value == 1;
                }

                return false;
            }
        }

        /// <summary>
        /// Both properties are computed on read, so raising their names is what makes bindings
        /// re-read them.
        /// </summary>
        private void InputAOverride_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("InputAOverrideActive");
            OnPropertyChanged("InputAOverrideState");
        }

        /// <summary>
        /// Always false when FwHasInputStim is false; otherwise true for any override value other
        /// than 2.
        /// </summary>
        public bool InputAOverrideActive => FwHasInputStim && m_inputAOverride?.ValueUInt != 2;
        /// <summary>
        /// A missing override field reads as InputStimFilter.None.
        /// </summary>
        public InputStimFilter InputAOverrideState => (InputStimFilter)(m_inputAOverride?.ValueUInt ?? (uint)InputStimFilter.None);

        //
        // IO-B VALUES
        //
        private bool InB => FwHasInputStim ? m_inputB?.Value == 1 : m_inBViewModel?.ValueBool == true;
        public bool IoB => InB || OutB;

        private void InputBOverride_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("InputBOverrideActive");
            OnPropertyChanged("InputBOverrideState");
        }

        public bool InputBOverrideActive => FwHasInputStim && m_inputBOverride?.ValueUInt != 2;
        public InputStimFilter InputBOverrideState => (InputStimFilter)(m_inputBOverride?.ValueUInt ?? (uint)InputStimFilter.None);

        private bool OutB
        {
            get
            {
                // With AutoBrake set to 1, output B reports IsBrakeDisabled and skips the output
                // and mask checks; a missing IsBrakeDisabled field reads as off.
                if (m_autoBrakeField?.Value == 1)
                {
                    return m_isBrakeDisabled?.Value == 1;
                }
                
                if (m_node is IEcNode)
                {
                    if (m_outputB != null && m_outputBMask != null)
                    {
                        // Same masking as OutA: value 1 with mask 1 is on, and any other
                        // combination is off.
                        return (m_outputB.Value & m_outputBMask.Value) == 1;
                    }
                }
                else if (m_node is IIpNativeNode)
                {
                    return m_outputB?.Value == 1;
                }

                return false;
            }
        }

        /// <summary>
        /// Raises IoA, then recomputes both labels, because the label depends on IoA and InA
        /// together.
        /// </summary>
        private void OutputA_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IoA));
            UpdateInputLabels(sender, e);
        }

        private void OutputB_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IoB));
            UpdateInputLabels(sender, e);
        }

        /// <summary>
        /// Written only by Setup_ValueChanged; SetProperty raises PropertyChanged only when the
        /// value actually changes.
        /// </summary>
        public bool IoAIsSetUp
        {
            get { return m_inputAIsSetup; }
            private set { SetProperty(ref m_inputAIsSetup, value); }
        }

        public bool IoBIsSetUp
        {
            get { return m_inputBIsSetup; }
            private set { SetProperty(ref m_inputBIsSetup, value); }
        }

        private void Setup_ValueChanged(object sender, EventArgs e)
        {
            // In every source field, value 1 selects input A and value 2 selects input B. For
            // example, HomeSensorSrc 2 and NegLimSwitchSrc 1 make both A and B count as set up.
            var inputAIsHome = m_homeSensorSrcField?.Value == 1;
            var inputBIsHome = m_homeSensorSrcField?.Value == 2;
            var inputACanLimitCw = m_negLimSwitchSrcField?.Value == 1 || m_posLimSwitchSrcField?.Value == 1;
            var inputBCanLimitCw = m_negLimSwitchSrcField?.Value == 2 || m_posLimSwitchSrcField?.Value == 2;
            var inputALimitConfiguredOrInterlockConfigured = inputACanLimitCw || inputAIsHome || m_interlockSrcField?.Value == 1;
            // Input B also counts as set up when AutoBrake is 1, even with no limit, home or
            // interlock source; input A has no such case.
            var inputBLimitConfiguredOrInterlockConfigured = inputBCanLimitCw || inputBIsHome || m_interlockSrcField?.Value == 2 || m_autoBrakeField?.Value == 1;

            IoAIsSetUp = inputALimitConfiguredOrInterlockConfigured;
            IoBIsSetUp = inputBLimitConfiguredOrInterlockConfigured;
        }

        public string IoAMessage
        {
            get { return m_inputAMessage; }
            private set { SetProperty(ref m_inputAMessage, value); }
        }

        public string IoBMessage
        {
            get { return m_inputBMessage; }
            private set { SetProperty(ref m_inputBMessage, value); }
        }
        /// <summary>
        /// Rebuilds both messages each time, because any one config change can affect either
        /// input's text.
        /// </summary>
        public void SetupMessage_ValueChanged(object sender, EventArgs e)
        {
            IoAMessage = BuildInputMessage(true);
            IoBMessage = BuildInputMessage(false);
        }

        /// <summary>
        /// With no homing method parameter, the null comparisons yield false, so a home-switch
        /// assignment always gets the warning suffix.
        /// </summary>
        private bool SensorHomingActive()
        {
            // check if one of the homing methods 19-22 is selected
            return m_homingMethod?.Value >= 19 && m_homingMethod?.Value <= 22;
        }

        /// <summary>
        /// Appends one line per role in a fixed order: CW limit, CCW limit, home, interlock, then
        /// auto-brake for B only, with '\n' only between lines. For example, input A as the
        /// inverted negative limit and the home switch under homing method 17 gives "Limit CW
        /// motion when Input turns Off\nUsed as home switch, Homing Method not set to use home
        /// switch".
        /// </summary>
        private string BuildInputMessage(bool forInputA)
        {
            var sb = new StringBuilder();

            if (forInputA ? m_negLimSwitchSrcField?.Value == 1 : m_negLimSwitchSrcField?.Value == 2)
            {
                // An inverted flag of 1 gives "Off"; any other value, or a missing field, gives
                // "On".
                sb.Append("Limit CW motion when Input turns " + (m_negLimSwitchInvertedField?.Value == 1 ? "Off" : "On"));
            }

            if (forInputA ? m_posLimSwitchSrcField?.Value == 1 : m_posLimSwitchSrcField?.Value == 2)
            {
                if (sb.Length > 0)
                {
                    sb.Append('\n');
                }
                sb.Append("Limit CCW motion when Input turns " + (m_posLimSwitchInvertedField?.Value == 1 ? "Off" : "On"));
            }

            if (forInputA ? m_homeSensorSrcField?.Value == 1 : m_homeSensorSrcField?.Value == 2)
            {
                if (sb.Length > 0)
                {
                    sb.Append('\n');
                }
                sb.Append("Used as home switch");
                if (!SensorHomingActive())
                {
                    sb.Append(", Homing Method not set to use home switch");
                }
            }

            if (forInputA ? m_interlockSrcField?.Value == 1 : m_interlockSrcField?.Value == 2)
            {
                if (sb.Length > 0)
                {
                    sb.Append('\n');
                }
                // The wording here follows the opposite pattern to the limit lines: an inverted
                // flag of 1 gives "on", otherwise "off".
                sb.Append("Interlock: shutdown when Input turns " + (m_interlockInvertedField?.Value == 1 ? "on" : "off"));
            }

            if (!forInputA && m_autoBrakeField?.Value == 1)
            {
                if (sb.Length > 0)
                {
                    sb.Append('\n');
                }
                sb.Append("Output B is set to Auto-Brake");
            }

            // When no role matched, the result is the fallback text, for example "Input B not set
            // to control anything".
            return sb.Length == 0 ? (forInputA ? "Input A" : "Input B") + " not set to control anything"
                : sb.ToString();
        }

        //
        // CHANGE LABELS BASED ON IO-A and IO-B values
        //
        private void UpdateInputLabels(object sender, EventArgs e)
        {
            if (m_node != null)
            {
                // Input wins over output: if InA is on the label is "Input A" even when the output
                // is on too, "Output A" means only the output is on, and "I/O A" means neither is
                // on.
                if (IoA && InA)
                {
                    IoALabel = "Input A";
                }
                else if (IoA)
                {
                    IoALabel = "Output A";
                }
                else
                {
                    IoALabel = "I/O A";
                }

                if (IoB && InB)
                {
                    IoBLabel = "Input B";
                }
                else if (IoB)
                {
                    IoBLabel = "Output B";
                }
                else
                {
                    IoBLabel = "I/O B";
                }
            }

            // The label properties have plain setters that raise no notification, so both names
            // are raised here on every call, even when m_node is null and the labels did not
            // change.
            OnPropertyChanged("IoALabel");
            OnPropertyChanged("IoBLabel");
        }

        /// <summary>
        /// Always true for this control.
        /// </summary>
        public bool SwCommandMode => true;

        /// <summary>
        /// Set only in the constructor; false for a null node and for node types that are neither
        /// EtherCAT nor IP-native.
        /// </summary>
        private bool FwHasInputStim { get; }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Removes the same handler from each source it was added to in the
                    // constructor; a missed removal would keep this object referenced by the
                    // node's fields.
                    m_inAViewModel?.ValueChanged.RemoveHandler(OutputA_ValueChanged);
                    m_inBViewModel?.ValueChanged.RemoveHandler(OutputB_ValueChanged);

                    m_inputA?.ValueChanged.RemoveHandler(OutputA_ValueChanged);
                    m_inputB?.ValueChanged.RemoveHandler(OutputB_ValueChanged);
                    m_outputA?.ValueChanged.RemoveHandler(OutputA_ValueChanged);
                    m_outputB?.ValueChanged.RemoveHandler(OutputB_ValueChanged);
                    m_isBrakeDisabled?.ValueChanged.RemoveHandler(OutputB_ValueChanged);
                    m_outputAMask?.ValueChanged.RemoveHandler(OutputA_ValueChanged);
                    m_outputBMask?.ValueChanged.RemoveHandler(OutputB_ValueChanged);

                    m_inputAOverride?.ValueChanged.RemoveHandler(InputAOverride_ValueChanged);
                    m_inputBOverride?.ValueChanged.RemoveHandler(InputBOverride_ValueChanged);

                    m_homingMethod?.ValueChanged.RemoveHandler(Setup_ValueChanged);
                    m_homingMethod?.ValueChanged.RemoveHandler(SetupMessage_ValueChanged);
                    m_inputMapReg?.ValueChanged.RemoveHandler(Setup_ValueChanged);
                    m_inputMapReg?.ValueChanged.RemoveHandler(SetupMessage_ValueChanged);

                    m_autoBrakeField?.ValueChanged.RemoveHandler(OutputB_ValueChanged);
                    m_autoBrakeField?.ValueChanged.RemoveHandler(Setup_ValueChanged);
                    m_autoBrakeField?.ValueChanged.RemoveHandler(SetupMessage_ValueChanged);

                    // Only the view models created by the factory are disposed; fields obtained
                    // from the node are just unhooked.
                    m_inAViewModel?.Dispose();
                    m_inBViewModel?.Dispose();
                    m_inputAOverride?.Dispose();
                    m_inputBOverride?.Dispose();
                }

                // Marks the object disposed so a second Dispose call does nothing.
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
