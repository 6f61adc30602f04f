/*
 * Exposes the live status of a fieldbus drive node as bindable strings and view models. The
 * constructor looks up the node's op-mode and last-error parameters, builds view models for the
 * state machine and port link activity, and subscribes to each one's ValueChanged event. Each
 * handler raises PropertyChanged for the derived property that reads that parameter, so the view
 * re-reads the formatted text. Dispose removes those subscriptions and disposes the view models
 * this instance created.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.Numerics;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class EcStatusControlVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        #region Private fields
        private readonly IEcNode m_node;
        private readonly FirmwareManager m_firmwareManager = new FirmwareManager();
        private bool m_disposed;
        private readonly IParameter<double> m_lastErrorCode;
        private readonly IParameter<double> m_opModeDisplay; //24673
        #endregion

        #region Public Constructors

        /// <summary>
        /// Binds to whichever node is active in the network tree at the moment this view model is
        /// constructed.
        /// </summary>
        public EcStatusControlVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance)
        {
        }

        internal EcStatusControlVM (Model.Nodes.INode node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory)
        {
            // When the node is not an IEcNode nothing is subscribed: all parameters and view
            // models stay null and IsConnected stays false.
            if (node is IEcNode andNode)
            {
                m_node = andNode;
                IsEtherCat = m_node.NodeID == cliNodeIds.NODEID_EC;
                // TryGetParam leaves the field null when the node lacks the parameter, so every
                // later use of it goes through a null check.
                m_node.TryGetParam(24673u, 0u, out m_opModeDisplay);
                m_opModeDisplay?.ValueChanged.AddHandler(EcOpMode_ValueChanged);

                (bool, IParameterVM) result = paramVmFactory.TryCreate(m_node, ParameterKeys.EsmState, ParamNameFormat.DisplayLong);
                EsmState = result.Item2;
                EsmState.ValueChanged.AddHandler(EsmState_ValueChanged);

                // Both port fields below read this same parameter key, so this one change handler
                // refreshes both.
                result = paramVmFactory.TryCreate(m_node, ParameterKeys.TestPointIo1, ParamNameFormat.DisplayLong);
                TPIO1 = result.Item2;
                TPIO1.ValueChanged.AddHandler(LinkActivity_ValueChanged);

                PortALinkActivity = fieldVmFactory.Create(m_node, ParameterKeys.TestPointIo1, "Port A Link Activity");
                PortBLinkActivity = fieldVmFactory.Create(m_node, ParameterKeys.TestPointIo1, "Port B Link Activity");

                m_node.TryGetParam(24639u, 0u, out m_lastErrorCode);
                m_lastErrorCode?.ValueChanged.AddHandler(LastErrorCode_ValueChanged);

                IsConnected = true;
            }
        }
        #endregion

        /// <summary>
        /// A new list is built on each read, and it names only the one allowed node type.
        /// </summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>
        {
            cliNodeIds.NODEID_EC
        };

        public bool IsEtherCat { get; }

        private void EcOpMode_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(EcOpModeString));
        }

        public string EcLastErrorCode
        {
            get
            {
                // A missing parameter and a zero value both give an empty string, so nothing is
                // shown until a nonzero code arrives.
                if (m_lastErrorCode == null || m_lastErrorCode.Value == 0)
                {
                    return string.Empty;
                }

                // Nonzero codes are formatted from the raw value bytes rather than from the
                // double.
                return HexHelper.BufferToString(m_lastErrorCode?.ValueRaw, true);
            }
        }

        private void LastErrorCode_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(EcLastErrorCode));
        }

        public string EcOpModeString
        {
            get
            {
                if (m_opModeDisplay != null)
                {
                    // The double is truncated to int before the lookup, so 3.0 and 3.9 both map to
                    // the entry for 3, and a value with no entry in the name table gives the error
                    // text.
                    if (!EcOpModeNames.Names.TryGetValue((EcOperatingMode)(int)m_opModeDisplay.Value, out var result))
                    {
                        return "ERR: Unsupported mode";
                    }

                    return result;
                }

                // Reached only when the node lacks the op-mode parameter.
                return "Unsupported";
            }
        }

        public IParameterVM EsmState { get; }

        private void EsmState_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(EsmStateString));
        }

        public string EsmStateString
        {
            get
            {
                // The parameter view model holds its value as text, so it is parsed first; text
                // that is not a number falls to the error string below, as does a number that is
                // not a named state after truncation to int.
                if (EsmState != null && double.TryParse(EsmState.Value, out var result))
                {
                    return ((Model.Nodes.EtherCAT.EsmState)(int)result) switch
                    {
                        Model.Nodes.EtherCAT.EsmState.Unknown => "Unknown State",
                        Model.Nodes.EtherCAT.EsmState.Init => "Init",
                        Model.Nodes.EtherCAT.EsmState.PreOp => "Pre-Operational",
                        Model.Nodes.EtherCAT.EsmState.Bootstrap => "Bootstrap",
                        Model.Nodes.EtherCAT.EsmState.SafeOp => "Safe-Operational",
                        Model.Nodes.EtherCAT.EsmState.Op => "Operational",
                        _ => "ERROR: Invalid State",
                    };
                }

                return "ERROR: Invalid State";
            }
        }

        public IParameterVM TPIO1 { get; }

        private void LinkActivity_ValueChanged(object sender, EventArgs e)
        {
            // Both properties are raised even though the field references never change, so that
            // bindings on them re-read their values.
            OnPropertyChanged(nameof(PortALinkActivity));
            OnPropertyChanged(nameof(PortBLinkActivity));
        }
        public IFieldVM PortALinkActivity { get; }

        public IFieldVM PortBLinkActivity { get; }

        public bool IsConnected { get; }

        /// <summary>
        /// Forwarded from the firmware manager; nothing in this class raises PropertyChanged for
        /// it.
        /// </summary>
        public bool FwValid => m_firmwareManager.FwValid;

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes every Dispose call after the first do nothing.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Parameters taken from the node are only unsubscribed, while the factory-made
                    // view models and the firmware manager are also disposed.
                    m_opModeDisplay?.ValueChanged.RemoveHandler(EcOpMode_ValueChanged);
                    EsmState?.ValueChanged.RemoveHandler(EsmState_ValueChanged);
                    EsmState?.Dispose();
                    TPIO1?.ValueChanged.RemoveHandler(LinkActivity_ValueChanged);
                    TPIO1?.Dispose();
                    m_firmwareManager.Dispose();
                    m_lastErrorCode?.ValueChanged.RemoveHandler(LastErrorCode_ValueChanged);
                }

                // Set even when disposing is false, in which case no managed cleanup runs.
                m_disposed = true;
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)'.
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
