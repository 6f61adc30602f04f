/*
 * Shows a node's EtherCAT status. The constructor reads the operating-mode display and
 * last-error-code objects from the node's parameter collection, and builds view models for the ESM
 * state and for TPIO1, including two link-activity fields. Each source's ValueChanged event is
 * hooked to a handler that raises PropertyChanged for the matching string or field property, so
 * bindings re-read the values. Dispose removes those handlers and disposes the created view models
 * and the firmware manager. With a null node nothing is bound and IsConnected stays false.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    using Model;
    using Model.Commands;
    using Model.Nodes;
    using Model.Nodes.EtherCAT;
    using Model.Parameters.EtherCAT;
    using Parameter;
    using ParameterChart;
    using sFndCLIWrapper;
    using System;
    using Syraren.Utilities.MvvmToolKit;
    using Syraren.Utilities.Numerics;
    using Utilities;

    public class EcStatusControlVM : ObservableObject, IRebindToActiveNode
    {
        private readonly INode m_node;
        private readonly FirmwareManager m_firmwareManager;

        /// <summary>
        /// Binds to the network tree's active node at construction time, using the shared parameter
        /// and field factories.
        /// </summary>
        public EcStatusControlVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, Field.FieldVMFactory.Instance)
        {
        }

        internal EcStatusControlVM(INode node, IParamVMFactory paramViewModelFactory, Field.IFieldVMFactory fieldViewModelFactory)
        {
            m_firmwareManager = new FirmwareManager();

            m_node = node;
            if (m_node != null)
            {
                IsEtherCat = (m_node?.HardwarePlatform == cliMNOptionReg._hwPlatforms.hwEtherCAT);

                // The node is cast directly, so a node that does not implement IEcParamCollection
                // throws InvalidCastException here.
                var paramCollection = (IEcParamCollection)m_node;
                // Object 0x6061, subindex 0, backs EcOpModeString; the getter reports
                // "Unsupported" while this field is null.
                paramCollection.TryGetParam(0x6061, 0x00, out m_opModeDisplay);

                var op = m_opModeDisplay as IEcParameterBase;
                op?.ValueChanged.AddHandler(UpdateEcOpMode);

                // The view model in the result's Item2 is kept, and its changes re-raise
                // EsmStateString.
                var esmStateResult = paramViewModelFactory.TryCreate(m_node, ParameterKeys.ECAT_ESM_STATE_HANDLER, ParamNameFormatEnum.Long);
                EsmState = esmStateResult.Item2;
                EsmState.ValueChanged.AddHandler(UpdateEsmState);

                var tpio1Result = paramViewModelFactory.TryCreate(m_node, ParameterKeys.ECAT_TPIO1, ParamNameFormatEnum.Long);
                TPIO1 = tpio1Result.Item2;
                TPIO1.ValueChanged.AddHandler(UpdateLinkActivity);
                // Both fields read the same TPIO1 parameter and differ only by field name, so
                // UpdateLinkActivity refreshes both on every TPIO1 change.
                PortALinkActivity = fieldViewModelFactory.Create(m_node, ParameterKeys.ECAT_TPIO1, "Port A Link Activity", null);
                PortBLinkActivity = fieldViewModelFactory.Create(m_node, ParameterKeys.ECAT_TPIO1, "Port B Link Activity", null);

                // Object 0x603F, subindex 0, backs EcLastErrorCode.
                paramCollection.TryGetParam(0x603F, 0x00, out m_lastErrorCode);
                var ec = m_lastErrorCode as IEcParameterBase;
                ec?.ValueChanged.AddHandler(UpdateErrorCode);

                // Set only here, so it is true exactly when a node was supplied.
                IsConnected = true;
            }
        }

        private bool m_isEtherCat;
        public bool IsEtherCat
        {
            get => m_isEtherCat;
            private set => SetProperty(ref m_isEtherCat, value);
        }

        private readonly IEcParameter<double> m_lastErrorCode;

        private readonly IEcParameter<double> m_opModeDisplay;
        private void UpdateEcOpMode(object sender, EventArgs e)
        {
            OnPropertyChanged("EcOpModeString");
        }

        /// <summary>
        /// A missing parameter or a zero value gives an empty string. Otherwise the parameter's raw
        /// bytes are formatted as hex with a "0x" prefix.
        /// </summary>
        public string EcLastErrorCode
            => (m_lastErrorCode is null || m_lastErrorCode.Value == 0)
                ? string.Empty
                : HexHelper.BufferToString(((IEcParameterBase)m_lastErrorCode)?.ValueRaw, true, "0x");

        private void UpdateErrorCode(object sender, EventArgs e)
        {
            OnPropertyChanged("EcLastErrorCode");
        }

        public string EcOpModeString
        {
            get
            {
                if (m_opModeDisplay != null)
                {
                    // The numeric value is cast to EcOperatingModes and looked up in the name
                    // table. A value with no entry gives an error text that differs from the
                    // null-parameter case.
                    if (!EcOpModeNames.Names.TryGetValue((EcOperatingModes)m_opModeDisplay.Value, out var name))
                    {
                        return "ERR: Unsupported mode";
                    }
                    return name;
                }

                return "Unsupported";
            }
        }

        public IParameterVM EsmState { get; }
        private void UpdateEsmState(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged("EsmStateString");
        }
        public string EsmStateString
        {
            get
            {
                // The ESM value arrives as text and is parsed to a double before the enum cast. A
                // null view model or unparseable text ends in the same error string as an
                // undefined enum value.
                if (EsmState != null && double.TryParse(EsmState.Value, out var d))
                {
                    var esm = (EsmStatesEnum)d;
                    switch (esm)
                    {
                        case EsmStatesEnum.NoState:
                            return "Unknown State";
                        case EsmStatesEnum.InitState:
                            return "Init";
                        case EsmStatesEnum.PreOperational:
                            return "Pre-Operational";
                        case EsmStatesEnum.BootStrap:
                            return "Bootstrap";
                        case EsmStatesEnum.SafeOperational:
                            return "Safe-Operational";
                        case EsmStatesEnum.Operational:
                            return "Operational";
                        default:
                            return "ERROR: Invalid State";
                    }
                }
                return "ERROR: Invalid State";
            }
        }
        public IParameterVM TPIO1 { get; }
        private void UpdateLinkActivity(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged("PortALinkActivity");
            OnPropertyChanged("PortBLinkActivity");
        }

        public Field.IFieldVM PortALinkActivity { get; }
        public Field.IFieldVM PortBLinkActivity { get; }

        public bool IsConnected { get; }
        /// <summary>
        /// Read from the firmware manager on each access; nothing raises a change notification for
        /// it.
        /// </summary>
        public bool FwValid => m_firmwareManager.FwValid;
       
        protected override void Dispose(bool disposing)
        {
            if(!IsDisposed)
            {
                base.Dispose(disposing);
                // Handlers were attached only when a node existed, so unbinding is limited to that
                // case and to managed disposal.
                if(disposing && m_node != null)
                {
                    // unbind events
                    var opModeDisplay = m_opModeDisplay as IEcParameterBase;
                    opModeDisplay?.ValueChanged.RemoveHandler(UpdateEcOpMode);

                    if (EsmState != null)
                        EsmState.ValueChanged.RemoveHandler(UpdateEsmState);
                    EsmState?.Dispose();

                    if (TPIO1 != null)
                        TPIO1.ValueChanged.RemoveHandler(UpdateLinkActivity);
                    TPIO1?.Dispose();

                    // The manager is created for every instance, even without a node, but is
                    // disposed only inside this node check.
                    m_firmwareManager.Dispose();
                    ((IEcParameterBase)m_lastErrorCode)?.ValueChanged.RemoveHandler(UpdateErrorCode);
                }
            }
        }
    }
}
