/*
 * Shows how the drive reacts when it is disabled, quick-stopped, halted, loses its connection or
 * faults, as enum properties a view can bind to. Each property is backed by a parameter fetched
 * from the node once, in the constructor. The constructor looks parameters up by numeric indices
 * on an EtherCAT node or by named keys on an IP-native node, and it throws if a required parameter
 * is missing. Getters and setters go straight to the parameters and keep no cached copy,
 * converting between the enum and whatever numeric type the node supplied. Weak-event handlers
 * turn parameter value and write-access changes into PropertyChanged notifications, and Dispose
 * removes those handlers and disposes the two parameter view models.
 */
using System;
using System.Collections.Generic;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Both node paths produce the same property set, so one view can serve either kind of node;
    /// IsIpNative and FaultReactionAvailable tell the view which parts apply.
    /// </summary>
    public class EtherDisableAndStopOptionsVM : CommunityToolkit.Mvvm.ComponentModel.ObservableObject,
        IRebindToActiveNode,
        IDisposable
    {
        /// <summary>
        /// Held as IParameterBase because the value type differs by node kind; the get and set
        /// helpers test for IParameter&lt;int&gt; and IParameter&lt;double&gt; at run time.
        /// </summary>
        private readonly IParameterBase m_disableOperationOptionCode;
        /// <summary>
        /// Only the EtherCAT path assigns this, so on an IP-native node it stays null:
        /// QuickStopOption then reads Abrupt, writes are dropped and QuickStopWriteAccess is false.
        /// </summary>
        private readonly IParameter<double> m_quickStopOptionCode;
        private readonly IParameterBase m_haltOptionCode;
        private readonly IParameterBase m_abortConnOptionCode;
        /// <summary>
        /// Optional: stays null when the node lacks the fault-reaction parameter, which
        /// FaultReactionAvailable reports.
        /// </summary>
        private readonly IParameterBase m_faultReactionOptionCode;

        /// <summary>
        /// Set by Dispose(bool) so that a second Dispose call does nothing.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Binds to whichever node is active in the network tree at the moment of creation; later
        /// changes of the active node do not affect this instance.
        /// </summary>
        public EtherDisableAndStopOptionsVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance)
        {
        }

        /// <summary>
        /// The node must be an EtherCAT node or an IP-native node; a null node or any other kind of
        /// node ends in ArgumentNullException.
        /// </summary>
        internal EtherDisableAndStopOptionsVM(INode node, IParamVMFactory paramVmFactory)
        {
            // EtherCAT (non ip-native)
            if (node is IEcNode ecNode)
            {
                // We need the Common table...required parameters
                if (!ecNode.TryGetParam(8560u, 0u, out IEcParameter<double> delayToDisableParam) ||
                    !ecNode.TryGetParam(24709u, 0u, out IEcParameter<double> quickstopDecelParam) ||
                    !ecNode.TryGetParamBase(24668u, 0u, out m_disableOperationOptionCode) ||
                    !ecNode.TryGetParam(24666u, 0u, out m_quickStopOptionCode) ||
                    !ecNode.TryGetParamBase(24669u, 0u, out m_haltOptionCode) ||
                    !ecNode.TryGetParamBase(24583u, 0u, out m_abortConnOptionCode))
                {
                    // Reached as soon as one lookup in the || chain fails; short-circuiting skips
                    // the lookups after it.
                    throw new InvalidOperationException("Required parameters are not present");
                }

                // The factory wraps each raw parameter in a view model for display and editing;
                // this object owns both wrappers and disposes them in Dispose(bool).
                DelayToDisable = paramVmFactory.Create(ecNode, delayToDisableParam);
                QuickStopDecel = paramVmFactory.Create(ecNode, quickstopDecelParam);

                // Optional param
                FaultReactionAvailable = ecNode.TryGetParamBase(24670u, 0u, out m_faultReactionOptionCode);

                // Ethernet (non ip-native)
                IsIpNative = false;
            }
            // IPnative
            else if (node is IIpNativeNode ipNativeNode)
            {
                // We need all required parameters
                if (!ipNativeNode.TryGetParam(ParameterKeys.DelayToDisable, out INodeParameter <double> delayDisableParam) ||
                    !ipNativeNode.TryGetParam(ParameterKeys.EstopDecel, out INodeParameter<double> quickStopParam) ||
                    !ipNativeNode.TryGetParamBase(ParameterKeys.kMpParamDisableActionCode, out m_disableOperationOptionCode) ||
                    !ipNativeNode.TryGetParamBase(ParameterKeys.kMpParamHaltActionCode, out m_haltOptionCode) ||
                    !ipNativeNode.TryGetParamBase(ParameterKeys.kMpParamFaultConnActionCode, out m_abortConnOptionCode))
                {
                    // No quick-stop option parameter is looked up on this path, so
                    // m_quickStopOptionCode remains null for IP-native nodes.
                    throw new InvalidOperationException("Required parameters are not present");
                }

                // The DisplayLong name format is requested only here; the EtherCAT wrappers use
                // the factory's default format.
                DelayToDisable = paramVmFactory.Create(ipNativeNode, delayDisableParam, 
                    nameFormat: ParamNameFormat.DisplayLong);
                QuickStopDecel = paramVmFactory.Create(ipNativeNode, quickStopParam, 
                    nameFormat: ParamNameFormat.DisplayLong);

                // Optional param
                FaultReactionAvailable = ipNativeNode.TryGetParamBase(ParameterKeys.kMpParamFaultReactionOptionCode, out m_faultReactionOptionCode);

                // Ip-Native ethernet (ecnodev2)
                IsIpNative = true;
            }
            else
            {
                // Covers both a null node and a node of any other kind.
                throw new ArgumentNullException(nameof(node));
            }

            // Hook up event listeners (unsubscribed in Dispose())
            m_disableOperationOptionCode?.ValueChanged.AddHandler(DisableOperation_ValueChanged);
            ((IParameterBase)m_quickStopOptionCode)?.ValueChanged.AddHandler(QuickStopOperation_ValueChanged);
            m_haltOptionCode?.ValueChanged.AddHandler(HaltOperation_ValueChanged);
            m_abortConnOptionCode?.ValueChanged.AddHandler(AbortConnectionOperation_ValueChanged);
            // The null-conditional calls let the optional fault-reaction parameter be absent, and
            // they also cover the quick-stop parameter, which is null on IP-native nodes.
            m_faultReactionOptionCode?.ValueChanged.AddHandler(FaultReactionOperation_ValueChanged);
            // Write-access handlers let bindings follow each option's editability as the node
            // grants or withdraws write permission.
            m_disableOperationOptionCode?.WriteAccessChanged.AddHandler(Disable_WriteAccessChanged);
            ((IParameterBase)m_quickStopOptionCode)?.WriteAccessChanged.AddHandler(QuickStop_WriteAccessChanged);
            m_haltOptionCode?.WriteAccessChanged.AddHandler(Halt_WriteAccessChanged);
            m_abortConnOptionCode?.WriteAccessChanged.AddHandler(AbortConnection_WriteAccessChanged);
            m_faultReactionOptionCode?.WriteAccessChanged.AddHandler(FaultReaction_WriteAccessChanged);
        }

        /// <summary>
        /// Builds a new list on every read, naming the node IDs this view model supports.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>
        {
            cliNodeIds.NODEID_EC,
            cliNodeIds.NODEID_IP_NATIVE
        };

        public IParameterVM QuickStopDecel { get; }

        public IParameterVM DelayToDisable { get; }

        /// <summary>
        /// Raises only the notification; the binding then calls the DisableOption getter, which
        /// reads the parameter afresh.
        /// </summary>
        private void DisableOperation_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(DisableOption));
        }

        /// <summary>
        /// Chooses the cast by the parameter's run-time type: an int value is used as it is, and a
        /// double is truncated to int first, so 2.0 becomes 2 before the enum cast. Falls back to
        /// Abrupt when the parameter matches neither type.
        /// </summary>
        private DisableOperationOptionCode GetDisableOperationOptionCode()
        {
            if (m_disableOperationOptionCode is IParameter<int> intParam)
            {
                // Ip-Native ethernet (ecnodev2)
                return (DisableOperationOptionCode) intParam.Value;
            }
            if (m_disableOperationOptionCode is IParameter<double> doubleParam)
            {
                // EtherCAT ethernet
                return (DisableOperationOptionCode)(int)doubleParam.Value;
            }
            return DisableOperationOptionCode.Abrupt;
        }
        /// <summary>
        /// Sends a write request through whichever parameter type matches; a double parameter
        /// receives the enum's integer as a double. Nothing happens if neither type matches.
        /// </summary>
        private void SetDisableOperationOptionCode(DisableOperationOptionCode value)
        {
            if (m_disableOperationOptionCode is IParameter<int> intParam)
            {
                // Ip-Native ethernet (ecnodev2)
                intParam.ValueSetRequest((int)value);
                return;
            }
            if (m_disableOperationOptionCode is IParameter<double> doubleParam)
            {
                // EtherCAT ethernet
                doubleParam.ValueSetRequest((double)(int)value);
            }
        }
        /// <summary>
        /// Computed from the parameter on every read, and the setter raises no PropertyChanged
        /// itself; bindings are refreshed by DisableOperation_ValueChanged when the parameter
        /// reports a change.
        /// </summary>
        public DisableOperationOptionCode DisableOption
        {
            get => GetDisableOperationOptionCode();
            set => SetDisableOperationOptionCode(value);
        }


        private void QuickStopOperation_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(QuickStopOption));
        }

        /// <summary>
        /// Truncates the double through int? and casts it to the enum, so 1.0 becomes member 1. A
        /// null parameter turns the whole chain null, and ?? then supplies Abrupt.
        /// </summary>
        public QuickStopOptionCode QuickStopOption
        {
            get => (QuickStopOptionCode?)(int?) m_quickStopOptionCode?.Value 
                   ?? QuickStopOptionCode.Abrupt;
            // With a null parameter the null-conditional call skips the write without an error.
            set => m_quickStopOptionCode?.ValueSetRequest((double)(int)value);
        }

        private void HaltOperation_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(HaltOption));
        }

        /// <summary>
        /// Follows the same pattern as the disable helpers: an int is used directly, a double is
        /// truncated, and any other type gives Abrupt.
        /// </summary>
        private HaltOptionCode GetHaltOptionCode()
        {
            if (m_haltOptionCode is IParameter<int> intParam)
            {
                // Ip-Native ethernet (ecnodev2)
                return (HaltOptionCode)intParam.Value;
            }
            if (m_haltOptionCode is IParameter<double> doubleParam)
            {
                // EtherCAT ethernet
                return (HaltOptionCode)(int)doubleParam.Value;
            }
            return HaltOptionCode.Abrupt;
        }
        /// <summary>
        /// An int parameter gets the enum's integer, a double parameter gets it as a double, and
        /// any other type is left unwritten.
        /// </summary>
        private void SetHaltOptionCode(HaltOptionCode value)
        {
            if (m_haltOptionCode is IParameter<int> intParam)
            {
                // Ip-Native ethernet (ecnodev2)
                intParam.ValueSetRequest((int)value);
                return;
            }
            if (m_haltOptionCode is IParameter<double> doubleParam)
            {
                // EtherCAT ethernet
                doubleParam.ValueSetRequest((double)(int)value);
            }
        }
        /// <summary>
        /// Reads and writes the parameter directly; the notification comes from
        /// HaltOperation_ValueChanged.
        /// </summary>
        public HaltOptionCode HaltOption
        {
            get => GetHaltOptionCode();
            set => SetHaltOptionCode(value);
        }

        private void AbortConnectionOperation_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(AbortOption));
        }

        /// <summary>
        /// Falls back to NoAction rather than Abrupt when the parameter matches neither type.
        /// </summary>
        private AbortConnectionOptionCode GetAbortConnectionOptionCode()
        {
            if (m_abortConnOptionCode is IParameter<int> intParam)
            {
                // Ip-Native ethernet (ecnodev2)
                return (AbortConnectionOptionCode)intParam.Value;
            }
            if (m_abortConnOptionCode is IParameter<double> doubleParam)
            {
                // EtherCAT ethernet
                return (AbortConnectionOptionCode)(int)doubleParam.Value;
            }
            return AbortConnectionOptionCode.NoAction;
        }
        /// <summary>
        /// Writes through the matching parameter type, exactly as the halt and disable setters do.
        /// </summary>
        private void SetAbortConnectionOptionCode(AbortConnectionOptionCode value)
        {
            if (m_abortConnOptionCode is IParameter<int> intParam)
            {
                // Ip-Native ethernet (ecnodev2)
                intParam.ValueSetRequest((int)value);
                return;
            }
            if (m_abortConnOptionCode is IParameter<double> doubleParam)
            {
                // EtherCAT ethernet
                doubleParam.ValueSetRequest((double)(int)value);
            }
        }
        public AbortConnectionOptionCode AbortOption
        {
            get => GetAbortConnectionOptionCode();
            set => SetAbortConnectionOptionCode(value);
        }

        private void FaultReactionOperation_ValueChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(FaultReactionOption));
        }

        /// <summary>
        /// Returns Invalid when the optional parameter is absent or of another type, so callers can
        /// tell the setting apart from any real option.
        /// </summary>
        private FaultReactionOptionCode GetFaultReactionOptionCode()
        {
            if (m_faultReactionOptionCode is IParameter<int> intParam)
            {
                // Ip-Native ethernet (ecnodev2)
                return (FaultReactionOptionCode)intParam.Value;
            }
            if (m_faultReactionOptionCode is IParameter<double> doubleParam)
            {
                // EtherCAT ethernet
                return (FaultReactionOptionCode)(int)doubleParam.Value;
            }
            return FaultReactionOptionCode.Invalid;
        }
        /// <summary>
        /// Writes nothing when the optional parameter is absent.
        /// </summary>
        private void SetFaultReactionOptionCode(FaultReactionOptionCode value)
        {
            if (m_faultReactionOptionCode is IParameter<int> intParam)
            {
                // Ip-Native ethernet (ecnodev2)
                intParam.ValueSetRequest((int)value);
                return;
            }
            if (m_faultReactionOptionCode is IParameter<double> doubleParam)
            {
                // EtherCAT ethernet
                doubleParam.ValueSetRequest((double)(int)value);
            }
        }

        /// <summary>
        /// Meaningful only when FaultReactionAvailable is true; otherwise reads give Invalid and
        /// writes are ignored.
        /// </summary>
        public FaultReactionOptionCode FaultReactionOption
        {
            get => GetFaultReactionOptionCode();
            set => SetFaultReactionOptionCode(value);
        }

        private void Disable_WriteAccessChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(DisableWriteAccess));
        }

        /// <summary>
        /// False when the parameter is missing.
        /// </summary>
        public bool DisableWriteAccess => m_disableOperationOptionCode?.WriteAccess ?? false;


        private void QuickStop_WriteAccessChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(QuickStopWriteAccess));
        }

        /// <summary>
        /// Cast to IParameterBase to reach WriteAccess; the field is null on IP-native nodes, which
        /// gives false.
        /// </summary>
        public bool QuickStopWriteAccess => ((IParameterBase)m_quickStopOptionCode)?.WriteAccess ?? false;


        private void Halt_WriteAccessChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(HaltWriteAccess));
        }

        public bool HaltWriteAccess => m_haltOptionCode?.WriteAccess ?? false;


        private void AbortConnection_WriteAccessChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(AbortConnectionWriteAccess));
        }

        public bool AbortConnectionWriteAccess => m_abortConnOptionCode?.WriteAccess ?? false;


        private void FaultReaction_WriteAccessChanged(object sender, EventArgs args)
        {
            // The name passed here must match the property below exactly, spelling included, or
            // bindings never see the notification.
            OnPropertyChanged(nameof(FaultReactionWriteAcces));
        }

        public bool FaultReactionWriteAcces => m_faultReactionOptionCode?.WriteAccess ?? false;

        /// <summary>
        /// Set once in the constructor from the result of the optional lookup.
        /// </summary>
        public bool FaultReactionAvailable { get; }

        /// <summary>
        /// True for IP-native nodes and false for EtherCAT nodes; it cannot change for the life of
        /// the object.
        /// </summary>
        public bool IsIpNative { get; }


        /// <inheritdoc />
        protected virtual void Dispose(bool disposing)
        {
            // This guard makes repeated Dispose calls harmless.
            if (!m_disposed)
            {
                // Only the explicit path removes handlers and disposes child view models; with
                // disposing false the method just marks the object disposed.
                if (disposing)
                {
                    // Unsubscribe from events...

                    // Subscribed in constructor
                    m_disableOperationOptionCode?.ValueChanged.RemoveHandler(DisableOperation_ValueChanged);
                    ((IParameterBase)m_quickStopOptionCode)?.ValueChanged.RemoveHandler(QuickStopOperation_ValueChanged);
                    m_haltOptionCode?.ValueChanged.RemoveHandler(HaltOperation_ValueChanged);
                    m_abortConnOptionCode?.ValueChanged.RemoveHandler(AbortConnectionOperation_ValueChanged);
                    m_faultReactionOptionCode?.ValueChanged.RemoveHandler(FaultReactionOperation_ValueChanged);
                    m_disableOperationOptionCode?.WriteAccessChanged.RemoveHandler(Disable_WriteAccessChanged);
                    ((IParameterBase)m_quickStopOptionCode)?.WriteAccessChanged.RemoveHandler(QuickStop_WriteAccessChanged);
                    m_haltOptionCode?.WriteAccessChanged.RemoveHandler(Halt_WriteAccessChanged);
                    m_abortConnOptionCode?.WriteAccessChanged.RemoveHandler(AbortConnection_WriteAccessChanged);
                    m_faultReactionOptionCode?.WriteAccessChanged.RemoveHandler(FaultReaction_WriteAccessChanged);

                    // Both were created for this object in the constructor, so it disposes them
                    // here.
                    QuickStopDecel.Dispose();
                    DelayToDisable.Dispose();
                }


                m_disposed = true;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            // No finalizer is declared here, so this call has an effect only if a derived class
            // adds one.
            GC.SuppressFinalize(this);
        }
    }
}
