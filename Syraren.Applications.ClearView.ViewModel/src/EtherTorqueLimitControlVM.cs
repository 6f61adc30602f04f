/*
 * Builds a view model for a motor's torque limits and maximum speed by wrapping four parameter
 * view models and working out the effective limit in each direction. The constructor picks the
 * parameter keys by node type. For an EtherCAT node it also looks up four objects and subscribes
 * to their streaming-state events through weak handlers. A change to max torque or to either
 * directional limit raises a change notification for the matching effective limit, which is
 * recomputed on each read. Dispose detaches every handler and disposes the four parameter view
 * models.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class EtherTorqueLimitControlVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Format strings passed to the factory: torque shows one decimal place, and speed shows
        /// group separators with up to three decimals.
        /// </summary>
        private const string FORMAT_ONE_DECIMAL_PLACE = "{0:F1}";
        private const string FORMAT_COMMA_SEPARATED_ZERO_MIN_THREE_MAX_DECIMAL_PLACES = "{0:#,##0.###}";

        /// <summary>
        /// These four are set only in the EtherCAT branch and stay null otherwise, which is why the
        /// streaming flags and Dispose use null-conditional access.
        /// </summary>
        private readonly IEcParameterBase m_maxTorqueEc;
        private readonly IEcParameterBase m_posTorqueEc;
        private readonly IEcParameterBase m_negTorqueEc;
        private readonly IEcParameterBase m_maxMotorSpeedEc;

        private bool m_disposed;
        /// <summary>
        /// True only when the node ID is NODEID_EC; it gates every streaming flag and the removal of
        /// streaming handlers in Dispose.
        /// </summary>
        private readonly bool m_isEC;

        /// <summary>
        /// Binds to the network tree's active node and the shared factory instance.
        /// </summary>
        public EtherTorqueLimitControlVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance)
        {
        }

        public EtherTorqueLimitControlVM(INode node, IParamVMFactory paramVmFactory)
        {
            const string GENERIC_TORQUE_UNITS = "% of Peak Rated Torque";

            sFndCLIWrapper.ParameterKeys maxTorqueKey;
            sFndCLIWrapper.ParameterKeys posTorqueLimitKey;
            sFndCLIWrapper.ParameterKeys negTorqueLimitKey;
            sFndCLIWrapper.ParameterKeys maxMotorSpeedKey;

            // The || chain stops at the first failed lookup and the constructor throws, so no
            // streaming handler is attached unless all four objects exist.
            if (node is IEcNode ecNode)
            {
                // Max Torque = 0x6072, Pos Torque Limit = 0x60E0, Neg Torque Limit = 0x60E1, Max Motor Speed = 0x6080
                if (!ecNode.TryGetParamBase(0x6072U, 0, out IEcParameterBase maxTorqueEc) ||
                    !ecNode.TryGetParamBase(0x60E0U, 0, out IEcParameterBase posTorqueEc) ||
                    !ecNode.TryGetParamBase(0x60E1U, 0, out IEcParameterBase negTorqueEc) ||
                    !ecNode.TryGetParamBase(0x6080U, 0, out IEcParameterBase maxMotorSpeedEc))
                {
                    throw new InvalidOperationException("Required parameters are not present");
                }

                m_maxTorqueEc = maxTorqueEc;
                m_posTorqueEc = posTorqueEc;
                m_negTorqueEc = negTorqueEc;
                m_maxMotorSpeedEc = maxMotorSpeedEc;

                // Max Torque (524)
                maxTorqueKey = (sFndCLIWrapper.ParameterKeys)524;
                // Torque Rules Form Pos (525)
                posTorqueLimitKey = (sFndCLIWrapper.ParameterKeys)525;
                // Torque Rules Form Neg (526)
                negTorqueLimitKey = (sFndCLIWrapper.ParameterKeys)526;
                // Max Motor Speed (529)
                maxMotorSpeedKey = sFndCLIWrapper.ParameterKeys.CYCLETIME;

                // Each handler only raises PropertyChanged for its own streaming flag.
                maxTorqueEc.IsStreamingChanged.AddHandler(MaxTorqueStreamingChanged_Handler);
                posTorqueEc.IsStreamingChanged.AddHandler(PosTorqueStreamingChanged_Handler);
                negTorqueEc.IsStreamingChanged.AddHandler(NegTorqueStreamingChanged_Handler);
                maxMotorSpeedEc.IsStreamingChanged.AddHandler(MaxMotorSpeedStreamingChanged_Handler);
            }
            else if (node is IIpNativeNode)
            {
                // Max Torque = 0x0000_000D (13)
                maxTorqueKey = sFndCLIWrapper.ParameterKeys.TorqueLimit;
                // Torque Rules Form Pos = 0x0000_0221 (545)
                posTorqueLimitKey = sFndCLIWrapper.ParameterKeys.TRQ_LIMIT_Positive;
                // Torque Rules Form Neg = 0x0000_0222 (546)
                negTorqueLimitKey = sFndCLIWrapper.ParameterKeys.CS_NEG_TORQ_LIMIT;
                // Max Motor Speed = 0x0000_0211 (529)
                maxMotorSpeedKey = sFndCLIWrapper.ParameterKeys.CYCLETIME;
            }
            else
            {
                // Any node that is neither EtherCAT nor IP native ends construction here, and so
                // does null, because a null node fails both type tests.
                throw new ArgumentNullException(nameof(node));
            }

            // Only Item2 of each factory result is kept. The wiring below and Dispose call members
            // on these properties without null checks.
            MaxTorque = paramVmFactory.TryCreate(node, maxTorqueKey, ParamNameFormat.DisplayLong, FORMAT_ONE_DECIMAL_PLACE, "Max Torque", GENERIC_TORQUE_UNITS, GENERIC_TORQUE_UNITS).Item2;
            PosTorqueLimit = paramVmFactory.TryCreate(node, posTorqueLimitKey, ParamNameFormat.DisplayLong, FORMAT_ONE_DECIMAL_PLACE, string.Empty, GENERIC_TORQUE_UNITS, GENERIC_TORQUE_UNITS).Item2;
            NegTorqueLimit = paramVmFactory.TryCreate(node, negTorqueLimitKey, ParamNameFormat.DisplayLong, FORMAT_ONE_DECIMAL_PLACE, string.Empty, GENERIC_TORQUE_UNITS, GENERIC_TORQUE_UNITS).Item2;
            MaxMotorSpeed = paramVmFactory.TryCreate(node, maxMotorSpeedKey, ParamNameFormat.DisplayLong, FORMAT_COMMA_SEPARATED_ZERO_MIN_THREE_MAX_DECIMAL_PLACES, null, null, null).Item2;

            // Max torque feeds both effective limits, but each directional limit feeds only its
            // own, so a max torque change refreshes both sides.
            MaxTorque.ValueChanged.AddHandler(EffectivePosLimit_ValueChanged);
            MaxTorque.ValueChanged.AddHandler(EffectiveNegLimit_ValueChanged);
            PosTorqueLimit.ValueChanged.AddHandler(EffectivePosLimit_ValueChanged);
            NegTorqueLimit.ValueChanged.AddHandler(EffectiveNegLimit_ValueChanged);

            // Evaluated once and not raised as a change. For example, a negative limit that
            // differs from its maximum makes this true even when the positive limit sits at its
            // maximum.
            DirectionalLimitsVisible = (PosTorqueLimit.Value != PosTorqueLimit.MaxValue || NegTorqueLimit.Value != NegTorqueLimit.MaxValue);

            // Only NODEID_EC counts here, whereas the EtherCAT branch above was chosen by the node's
            // type.
            m_isEC = node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_EC;
        }

        /// <summary>
        /// Builds a new list on every read.
        /// </summary>
        public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => new List<sFndCLIWrapper.cliNodeIds>()
        {
            sFndCLIWrapper.cliNodeIds.NODEID_EC,
            sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE
        };

        public bool DirectionalLimitsVisible { get; set; }

        public IParameterVM MaxTorque { get; }

        public IParameterVM PosTorqueLimit { get; }

        public IParameterVM NegTorqueLimit { get; }

        public IParameterVM MaxMotorSpeed { get; }

        /// <summary>
        /// Reads false for IP native nodes because the field is null there.
        /// </summary>
        public bool MaxTorqueStreaming => m_isEC && (m_maxTorqueEc?.IsStreaming ?? false);

        private void MaxTorqueStreamingChanged_Handler(object sender, ValueChangedEventArgs<bool> e)
        {
            OnPropertyChanged(nameof(MaxTorqueStreaming));
        }

        public bool PosTorqueStreaming => m_isEC && (m_posTorqueEc?.IsStreaming ?? false);

        private void PosTorqueStreamingChanged_Handler(object sender, ValueChangedEventArgs<bool> e)
        {
            OnPropertyChanged(nameof(PosTorqueStreaming));
        }

        public bool NegTorqueStreaming => m_isEC && (m_negTorqueEc?.IsStreaming ?? false);

        private void NegTorqueStreamingChanged_Handler(object sender, ValueChangedEventArgs<bool> e)
        {
            OnPropertyChanged(nameof(NegTorqueStreaming));
        }

        private void EffectivePosLimit_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(EffectivePosTorqueLimit));
        }

        /// <summary>
        /// Parses both display strings with the current culture and returns the smaller one as its
        /// original text; on a tie the positive limit is returned. Example: max 80.0 and positive
        /// limit 120.0 give "80.0". double.Parse throws FormatException for text that is not a
        /// number in the current culture.
        /// </summary>
        public string EffectivePosTorqueLimit => double.Parse(MaxTorque.Value, CultureInfo.CurrentCulture) < double.Parse(PosTorqueLimit.Value, CultureInfo.CurrentCulture) ? MaxTorque.Value : PosTorqueLimit.Value;

        private void EffectiveNegLimit_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(EffectiveNegTorqueLimit));
        }

        /// <summary>
        /// Same rule for the negative side: max 150.0 and negative limit 60.0 give "60.0".
        /// </summary>
        public string EffectiveNegTorqueLimit => double.Parse(MaxTorque.Value, CultureInfo.CurrentCulture) < double.Parse(NegTorqueLimit.Value, CultureInfo.CurrentCulture) ? MaxTorque.Value : NegTorqueLimit.Value;

        public bool MaxMotorSpeedStreaming => m_isEC && (m_maxMotorSpeedEc?.IsStreaming ?? false);

        private void MaxMotorSpeedStreamingChanged_Handler(object sender, ValueChangedEventArgs<bool> e)
        {
            OnPropertyChanged(nameof(MaxMotorSpeedStreaming));
        }

        /// <summary>
        /// The m_disposed guard makes repeat calls do nothing; with disposing false, only the flag
        /// is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!m_disposed)
            {
                // If disposing equals true, dispose all managed and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    if (m_isEC)
                    {
                        // Removal depends on m_isEC, and the null-conditional access covers nodes
                        // whose objects were never looked up.
                        m_maxTorqueEc?.IsStreamingChanged.RemoveHandler(MaxTorqueStreamingChanged_Handler);
                        m_posTorqueEc?.IsStreamingChanged.RemoveHandler(PosTorqueStreamingChanged_Handler);
                        m_negTorqueEc?.IsStreamingChanged.RemoveHandler(NegTorqueStreamingChanged_Handler);
                        m_maxMotorSpeedEc?.IsStreamingChanged.RemoveHandler(MaxMotorSpeedStreamingChanged_Handler);
                    }

                    // The handlers come off before the parameter view models are disposed, so this
                    // instance raises no effective-limit notification afterwards.
                    MaxTorque.ValueChanged.RemoveHandler(EffectivePosLimit_ValueChanged);
                    MaxTorque.ValueChanged.RemoveHandler(EffectiveNegLimit_ValueChanged);
                    PosTorqueLimit.ValueChanged.RemoveHandler(EffectivePosLimit_ValueChanged);
                    NegTorqueLimit.ValueChanged.RemoveHandler(EffectiveNegLimit_ValueChanged);

                    MaxTorque.Dispose();
                    PosTorqueLimit.Dispose();
                    NegTorqueLimit.Dispose();
                    MaxMotorSpeed.Dispose();
                }

                // Note disposing has been done.
                m_disposed = true;
            }
        }

        /// <summary>
        /// SuppressFinalize after Dispose(true) stops the finalizer from running the cleanup again.
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);

            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
    }
}
