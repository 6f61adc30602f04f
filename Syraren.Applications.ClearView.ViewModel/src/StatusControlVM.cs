/*
 * Drives a status panel for one drive node. The constructor wraps the node's bus voltage,
 * position, velocity and RMS peak parameters in display view models, picks an I/O status control
 * by node type, and subscribes to value-change events on the RMS levels, the blower option, the
 * part number, the power type and the I/O hub connection. Each handler recomputes one bound
 * property. The constructor also calls most handlers once, so the panel shows current values
 * before any change arrives. With a null node only the commands and the drive status view model
 * are built, and IsConnected stays false. Dispose unhooks every subscription and disposes each
 * owned view model and command.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.Logging;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// The ViewModel for the StatusControl window
    /// </summary>
    public class StatusControlVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        #region Constants

        /// <summary>
        /// A .NET custom format with positive, negative and zero sections, which always shows a
        /// sign on nonzero values: 1234 gives "+1,234", -1234 gives "-1,234" and 0 gives "0".
        /// </summary>
        private const string FORMAT_SIGN_INDICATED_COMMA_SEPARATED_NO_DECIMAL_PLACES = "{0:+#,##0;-#,##0;#,##0}";
        /// <summary>
        /// One decimal place with group separators, so 230.46 is shown as "230.5".
        /// </summary>
        private const string FORMAT_BUS_VOLTAGE_DECIMAL_PLACES = "{0:N1}";

        #endregion //Constants

        #region UIConstants

        internal const string LABEL_NAME_BUS_VOLTAGE = "Bus Volts";
        internal const string LABEL_NAME_BUS_VOLTAGE_UNITS = "V";
        internal const string LABEL_NAME_POSITION = "Position";
        internal const string LABEL_NAME_VELOCITY = "Velocity";
        internal const string LABEL_NAME_VELOCITY_RPM_UNITS = "RPM";
        internal const string LABEL_NAME_VELOCITY_CNTS_UNITS = "kcnts/s";
        #endregion //UIConstants

        #region Private Fields

        #region 么 Initialized by Class Constructor ?

        /// <summary>
        /// Null when the view model is built without an active node; every node-dependent member
        /// below then stays null.
        /// </summary>
        private readonly INode? m_node;
        // Not all Nodes have this parameter. Only added if it exists
        private readonly IParameterVM? m_velocityParamViewModel;
        // Not all Nodes have this parameter. Only added if it exists
        private readonly IParameterVM? m_positionParamViewModel;
        // Not all Nodes have a position control mode
        private readonly IParameterVM? m_rmsPeakParamViewModel;
        /// <summary>
        /// Created for every non-null node, including the I/O node type that skips position,
        /// velocity and RMS.
        /// </summary>
        private readonly IParameterVM? m_busVoltageMeasuredParamViewModel;
        /// <summary>
        /// Created even without a node; it is the only source of FwValid and is disposed with this
        /// view model.
        /// </summary>
        private readonly FirmwareManager m_firmwareManager;
        private readonly IIoStatusControl? m_ioStatusControl;
        /// <summary>
        /// Power type and hub connection are field view models owned here, so Dispose unhooks their
        /// handlers and disposes them.
        /// </summary>
        private readonly IFieldVM? m_powerType;
        private readonly IFieldVM? m_ioHubConn;
        /// <summary>
        /// Looked up with TryGetField, so it stays null on nodes without the UsingBlower field, and
        /// the blower warning is then always false.
        /// </summary>
        private readonly IParamField? m_usingBlower;
        private readonly IParameter<string>? m_partNumber;
        private readonly CurrentExceptionsVM? m_exceptionsViewModel;
        private bool m_showBlowerWarning;
        /// <summary>
        /// The two RMS readings are combined into RmsCombinedLevel; either may be absent on a given
        /// node.
        /// </summary>
        private readonly IParameter<double>? m_rmsLevel;
        private readonly IParameter<double>? m_rmsSlowLevel;
        /// <summary>
        /// Thresholds for RmsStage: values below MID_WARN give stage 0, values up to and including
        /// MAX_WARN give stage 1, and anything above gives stage 2.
        /// </summary>
        private const double MID_WARN = 80;
        private const double MAX_WARN = 90;
        /// <summary>
        /// Backing fields for RmsStage and RmsCombinedLevel; both start at 0, which is stage 0.
        /// </summary>
        private int m_rmsStage;
        private double m_rmsCombinedLevel;

        #endregion //ф Initialized by Class Constructor

        #region Commands
        /// <summary>
        /// Node commands are created even for a null node and are always disposed in Dispose.
        /// </summary>
        private readonly NodeCommand m_resetRmsPeak;
        private readonly NodeCommand m_positionZero;
        private readonly NodeCommand m_exceptionsClear;
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// I have a default constructor to make it easier to use in XAML
        /// </summary>
        public StatusControlVM() :
            this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance)
        { }

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="node">specified node, usually ClearView.Instance.NetworkTree.ActiveNode</param>
        /// <param name="paramVmFactory"></param>
        /// <param name="fieldVmFactory"></param>
        internal StatusControlVM(INode? node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory)
        {
            // Node Commands
            m_resetRmsPeak = new ResetRmsPeak(node);
            m_positionZero = new PositionZero(node);
            m_exceptionsClear = new ExceptionsClear(node);

            // Built for any node, including null, so the DriveStatusViewModel property is never
            // null.
            DriveStatusViewModel = new DriveStatusVM(node, fieldVmFactory);

            // Get the parameters for the page.
            m_firmwareManager = new FirmwareManager();
            m_node = node;

            // Everything in this block needs a node. If the node is null, the optional fields stay
            // null and IsConnected stays false.
            if (m_node != null)
            {
                (_, m_busVoltageMeasuredParamViewModel) = paramVmFactory.TryCreate(m_node, ParameterKeys.BusVoltageMeas, ParamNameFormat.DisplayLong,
                    FORMAT_BUS_VOLTAGE_DECIMAL_PLACES, LABEL_NAME_BUS_VOLTAGE, LABEL_NAME_BUS_VOLTAGE_UNITS, null);
                // The I/O node type gets no position, velocity, RMS or I/O status members, so
                // those properties stay null for it.
                if (m_node.NodeID != cliNodeIds.NODEID_IP_HUB)
                {
                    (_, m_positionParamViewModel) = paramVmFactory.TryCreate(m_node, ParameterKeys.PositionMeas, ParamNameFormat.DisplayLong,
                        FORMAT_SIGN_INDICATED_COMMA_SEPARATED_NO_DECIMAL_PLACES, LABEL_NAME_POSITION);
                    (_, m_velocityParamViewModel) = paramVmFactory.TryCreate(m_node, ParameterKeys.VelocityMeas, ParamNameFormat.DisplayLong,
                        FORMAT_SIGN_INDICATED_COMMA_SEPARATED_NO_DECIMAL_PLACES, LABEL_NAME_VELOCITY, LABEL_NAME_VELOCITY_CNTS_UNITS, LABEL_NAME_VELOCITY_RPM_UNITS);
                    (_, m_rmsPeakParamViewModel) = paramVmFactory.TryCreate(m_node, ParameterKeys.RmsPeak, ParamNameFormat.DisplayLong);
                    // TryGetParam leaves the field null when the node lacks the parameter; the
                    // null-conditional subscriptions below then do nothing.
                    m_node.TryGetParam(ParameterKeys.RmsLevel, out m_rmsLevel);
                    m_node.TryGetParam(ParameterKeys.RmsSlowLvl, out m_rmsSlowLevel);
                    m_rmsLevel?.ValueChanged.AddHandler(RmsLevel_ValueChanged);
                    m_rmsSlowLevel?.ValueChanged.AddHandler(RmsLevel_ValueChanged);
                    // The ValueChanged events only fire on a later change, so the handler is
                    // called once here to seed RmsCombinedLevel and RmsStage.
                    RmsLevel_ValueChanged(this, EventArgs.Empty);
                    // The tooltip handlers are also invoked once right after subscribing, so each
                    // tooltip matches the command's current CanExecute state.
                    ResetRmsPeak.CanExecuteChanged += RMSMax_CanExecuteChanged;
                    RMSMax_CanExecuteChanged(this, EventArgs.Empty);
                    PositionZero.CanExecuteChanged += PositionZero_CanExecuteChanged;
                    PositionZero_CanExecuteChanged(this, EventArgs.Empty);
                    // Two node types get the EtherNet-style I/O status control. Every other
                    // non-I/O node gets the input status control.
                    switch (m_node.NodeID)
                    {
                        case cliNodeIds.NODEID_EC:
                        case cliNodeIds.NODEID_IP_NATIVE:
                            m_ioStatusControl = new EcIoStatusControl();
                            break;
                        default: // Other nodes use input status I/O
                            m_ioStatusControl = new InputStatusControl();
                            break;
                    }
                }
                // True for three node types, or for any node when the developer setting is on.
                IsSupportedDriveOrDeveloper = m_node.NodeID == cliNodeIds.NODEID_EC
                    || m_node.NodeID == cliNodeIds.NODEID_IP_NATIVE
                    || m_node.NodeID == cliNodeIds.NODEID_IP
                    || ClearView.Instance.Settings.SoftwareDeveloper();
                // Stays null when there is no node, because this getter-only property is assigned
                // only here.
                IsIpDrive = m_node.NodeID == cliNodeIds.NODEID_IP || m_node.NodeID == cliNodeIds.NODEID_IP_NATIVE;
                m_exceptionsViewModel = new CurrentExceptionsVM(m_node, paramVmFactory, fieldVmFactory);
                // Created with Create rather than TryCreate, and used without null checks on the
                // next lines.
                m_ioHubConn = fieldVmFactory.Create(m_node, ParameterKeys.OutputRegister, "IOHubConnection");
                m_powerType = fieldVmFactory.Create(m_node, ParameterKeys.PowerStatus, "AcPhaseActive");
                m_node.TryGetField(ParameterKeys.ConfigHardware, "UsingBlower", out m_usingBlower);
                m_usingBlower?.ValueChanged.AddHandler(BlowerWarning_ValueChanged);
                m_node.TryGetParam(ParameterKeys.PartNumber, out m_partNumber);
                m_partNumber?.ValueChanged.AddHandler(BlowerWarning_ValueChanged);
                // Seeds ShowBlowerWarning from the current part number and UsingBlower values,
                // since both events fire only on later changes.
                BlowerWarning_ValueChanged(this, EventArgs.Empty);
                m_powerType.ValueChanged.AddHandler(PowerType_ValueChanged);
                PowerType_ValueChanged(this, EventArgs.Empty);
                // Not invoked now, because HubConnected reads the field directly; this handler
                // only raises the change notification later.
                m_ioHubConn.ValueChanged.AddHandler(IOHubConn_ValueChanged);
                IsConnected = true;
            }
        }
        #endregion //Constructors

        public IReadOnlyCollection<cliNodeIds> AllowedNodes { get; } = NodeAllowLists.AllMotors;
        /// <summary>
        /// Shared handler for both RMS events. It publishes the larger of the two readings, or the
        /// one that exists, or 0 when neither exists. Example: a fast level of 70 and a slow level
        /// of 85 give 85, which is stage 1.
        /// </summary>
        private void RmsLevel_ValueChanged(object? sender, EventArgs args)
        {
            if (m_rmsLevel is null)
            {
                RmsCombinedLevel = m_rmsSlowLevel?.Value ?? 0;
                return;
            }
            RmsCombinedLevel = m_rmsSlowLevel is not null
                ? Math.Max(m_rmsLevel.Value, m_rmsSlowLevel.Value)
                : m_rmsLevel.Value;
        }

        #region Commands

        /// <summary>
        /// Exposed as IRelayCommand; the NodeCommand fields stay private so this class can dispose
        /// them.
        /// </summary>
        public IRelayCommand ResetRmsPeak => m_resetRmsPeak;
        public IRelayCommand PositionZero => m_positionZero;
        public IRelayCommand ClearExceptions => m_exceptionsClear;

        #endregion

        #region Properties

        /// <summary>
        /// The read-only Parameter displaying the bus voltage
        /// </summary>
        public IParameterVM? BusVoltageMeasuredParamViewModel => m_busVoltageMeasuredParamViewModel;

        /// <summary>
        /// The read-only Parameter displaying the velocity
        /// </summary>
        public IParameterVM? VelocityParamViewModel => m_velocityParamViewModel;

        /// <summary>
        /// The read-only Parameter displaying the position
        /// </summary>
        public IParameterVM? PositionParamViewModel => m_positionParamViewModel;

        /// <summary>
        /// Either the EtherNet-style or the input status control, chosen in the constructor by node
        /// type; null for the I/O node type or without a node.
        /// </summary>
        public IIoStatusControl? IoStatusControl => m_ioStatusControl;

        public bool? IsIpDrive { get; }
        public string? PositionZeroTooltip { get; private set; }
        public string? RMSMaxTooltip { get; private set; }

        public string? PowerSourceTooltip { get; private set; }
        /// <summary>
        /// The tooltip is set only while the command can run; otherwise it is null, so the label
        /// shows no hint for an action that is unavailable.
        /// </summary>
        private void PositionZero_CanExecuteChanged(object? sender, EventArgs e)
        {
            PositionZeroTooltip = PositionZero.CanExecute(sender) ? "Double-click to set position to zero" : null;
            OnPropertyChanged(nameof(PositionZeroTooltip));
        }

        private void RMSMax_CanExecuteChanged(object? sender, EventArgs e)
        {
            RMSMaxTooltip = ResetRmsPeak.CanExecute(sender) ? "Click label to reset RMS max" : null;
            OnPropertyChanged(nameof(RMSMaxTooltip));
        }

        /// <summary>
        /// HubConnected is computed from the field, so a change only needs to be announced for the
        /// binding to read it again.
        /// </summary>
        private void IOHubConn_ValueChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(HubConnected));
        }

        /// <summary>
        /// The tooltip is set only on one hardware platform; on others PowerSourceTooltip stays
        /// null.
        /// </summary>
        private void PowerType_ValueChanged(object? sender, EventArgs eventArgs)
        {
            if (m_node is not null && m_node.HardwarePlatform == cliMNOptionReg._hwPlatforms.HW_AC_GREEN && m_powerType is not null)
            {
                PowerSourceTooltip = $"Power Source: {m_powerType.State}";
                OnPropertyChanged(nameof(PowerSourceTooltip));
            }
        }

        /// <summary>
        /// The read-only Parameter displaying the peak motor current since last reset
        /// </summary>
        public IParameterVM? RmsPeakParamViewModel => m_rmsPeakParamViewModel;
        public CurrentExceptionsVM? ExceptionsViewModel => m_exceptionsViewModel;
        public DriveStatusVM DriveStatusViewModel { get; }

        /// <summary>
        /// Binding for this property shows/hides the blower warning based on the check that we are connected to an actively cooled device with the blower disabled
        /// </summary>
        public bool ShowBlowerWarning
        {
            get => m_showBlowerWarning;
            private set => SetProperty(ref m_showBlowerWarning, value);
        }

        /// <summary>
        /// Recomputes the warning whenever the part number or UsingBlower changes. If either value
        /// is missing, the warning is off.
        /// </summary>
        private void BlowerWarning_ValueChanged(object? sender, EventArgs? e)
        {
            if (m_partNumber is not null && m_partNumber.Value is not null && m_usingBlower is not null)
            {
                // The part number is split on '-' and the segments go to PartNumberParser. The
                // warning is shown only when the parser accepts them and UsingBlower reads 0.
                var partArray = m_partNumber.Value.Split('-');
                ShowBlowerWarning = PartNumberParser.IsActivelyCooledModel(partArray) && m_usingBlower.Value == 0;
            }
            else
            {
                ShowBlowerWarning = false;
            }
        }

        /// <summary>
        /// Binding for this property shows/hides controls that line up with the connected device.
        /// </summary>
        public bool IsConnected { get; }

        /// <summary>
        /// False when there is no node or the field has no boolean value.
        /// </summary>
        public bool HubConnected => m_ioHubConn?.ValueBool ?? false;
        /// <summary>
        /// Binding for this property shows/hides controls that line up with blended digital
        /// </summary>
        public bool IsSupportedDriveOrDeveloper { get; }

        public double RmsCombinedLevel
        {
            get => m_rmsCombinedLevel;
            private set
            {
                // SetProperty returns false when the value is unchanged, so the stage is
                // recomputed only on a real change. Examples: 79.9 gives stage 0, 80 and 90 give
                // stage 1, and 90.1 gives stage 2.
                if (SetProperty(ref m_rmsCombinedLevel, value))
                {
                    if (m_rmsCombinedLevel < MID_WARN)
                    {
                        RmsStage = 0;
                    }
                    else if (m_rmsCombinedLevel <= MAX_WARN)
                    {
                        RmsStage = 1;
                    }
                    else
                    {
                        RmsStage = 2;
                    }
                }

            }
        }

        public int RmsStage
        {
            get => m_rmsStage;
            // Raises a change notification only when the stage actually moves.
            private set => SetProperty(ref m_rmsStage, value);
        }

        /// <summary>
        /// Is fw valid
        /// </summary>
        public bool FwValid => m_firmwareManager.FwValid;
        #endregion //Properties

        #region IDisposable
        /// <summary>
        /// Guards Dispose(bool), so repeat calls do nothing.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Disposes the child view models and the firmware manager that this class
                    // created.
                    DriveStatusViewModel.Dispose();
                    m_firmwareManager.Dispose();
                    m_exceptionsViewModel?.Dispose();
                    // Handlers are removed before anything else is disposed, so no change event
                    // can reach this view model after disposal.
                    m_rmsLevel?.ValueChanged.RemoveHandler(RmsLevel_ValueChanged);
                    m_rmsSlowLevel?.ValueChanged.RemoveHandler(RmsLevel_ValueChanged);
                    m_usingBlower?.ValueChanged.RemoveHandler(BlowerWarning_ValueChanged);
                    m_partNumber?.ValueChanged.RemoveHandler(BlowerWarning_ValueChanged);
                    // Unhooked before the commands are disposed on the next lines, so a late
                    // CanExecuteChanged cannot update the tooltips.
                    ResetRmsPeak.CanExecuteChanged -= RMSMax_CanExecuteChanged;
                    PositionZero.CanExecuteChanged -= PositionZero_CanExecuteChanged;
                    m_resetRmsPeak.Dispose();
                    m_positionZero.Dispose();
                    m_exceptionsClear.Dispose();

                    // The parameter view models are null when the node lacked the parameter, hence
                    // the null-conditional calls.
                    m_busVoltageMeasuredParamViewModel?.Dispose();
                    m_positionParamViewModel?.Dispose();
                    m_velocityParamViewModel?.Dispose();
                    m_rmsPeakParamViewModel?.Dispose();

                    // The handler is removed before the field view model is disposed, matching the
                    // subscription order in the constructor.
                    m_powerType?.ValueChanged.RemoveHandler(PowerType_ValueChanged);
                    m_powerType?.Dispose();
                    m_ioHubConn?.ValueChanged.RemoveHandler(IOHubConn_ValueChanged);
                    m_ioHubConn?.Dispose();
                    m_ioStatusControl?.Dispose();
                }

                // Set even when disposing is false, so later calls skip all cleanup.
                m_disposed = true;
            }
        }

        /// <summary>
        /// IDisposable.Dispose for this class
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
        #endregion //IDisposable
    }
}
