/*
 * Drives the status panel for one node. The constructor creates the panel's commands, its
 * drive-status and exception view models, and parameter view models for bus voltage, position,
 * velocity and peak RMS current. It then subscribes to parameter and field changes whose handlers
 * keep derived state current: a combined RMS level with its colour stage, a blower warning, a
 * power-source tooltip, and command tooltips that follow CanExecute. Each handler is also called
 * once at construction so the panel starts from live values. With no node, IsConnected stays
 * false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model;
using Syraren.Utilities.MvvmToolKit;
using static Syraren.Applications.ClearView.Model.Helpers.PartNumberParser;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class StatusControlVM : ObservableObject, IRebindToActiveNode
    {
        /// <summary>
        /// Three-section custom format for positive, negative and zero values. For example, 1234
        /// shows as +1,234, -1234 as -1,234, and 0 as 0 with no sign.
        /// </summary>
        private const string SignIndicatedCommaSeparatedNoDecimalPlaces = "{0:+#,##0;-#,##0;#,##0}";
        /// <summary>
        /// One decimal place with group separators; for example, 24.37 shows as 24.4.
        /// </summary>
        private const string BusVoltageDecimalPlaces = "{0:N1}";
        internal const string LabelNameBusVoltage = "Bus Volts";
        internal const string LabelNameBusVoltageUnits = "V";
        internal const string LabelNamePosition = "Position";
        internal const string LabelNameVelocity = "Velocity";
        internal const string LabelNameVelocityRPMunits = "RPM";
        internal const string LabelnameVelocityCNTSunits = "kcnts/s";

        private readonly INode m_node;
        /// <summary>
        /// The constructor replaces this initializer with its eventCollection argument.
        /// </summary>
        private readonly IEventCollection m_events = EventCollection.Instance;
        private readonly FirmwareManager m_firmwareManager;
        private readonly IFieldVM m_powerType;
        private readonly IParamField m_usingBlower;
        private readonly IParameter<string> m_partNumber;
        /// <summary>
        /// Recomputed whenever either the part-number string or the UsingBlower option bit changes.
        /// </summary>
        private bool m_showBlowerWarning;
        /// <summary>
        /// The fast and slow RMS current parameters may each be missing, so every use of them
        /// checks for null.
        /// </summary>
        private readonly IParameter<double> m_rmsLevel;
        private readonly IParameter<double> m_rmsSlowLevel;
        //The RMS Levels below serve as the upper bounds for new RMS stages.
        private const double MID_WARN = 80.0;
        private const double MAX_WARN = 90.0;
        // the stage to map different colors to our rms progress bars 
        private int m_rmsStage;
        // The RMS Level of the current drive.
        private double m_rmsCombinedLevel;


        /// <summary>
        /// Parameterless form for the view. It binds to the application's active node, the shared
        /// factories and the event collection.
        /// </summary>
        public StatusControlVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance,
                  FieldVMFactory.Instance, EventCollection.Instance)
        {

        }

        internal StatusControlVM(INode node, IParamVMFactory paramViewModelFactory, IFieldVMFactory fieldViewModelFactory, IEventCollection eventCollection)
        {
            m_events = eventCollection;
            // These objects are built before the null check, so they exist even when no node is
            // given.
            ResetRmsPeak = new ResetRmsPeak(m_events, node);
            PositionZero = new PositionZero(m_events, node);
            ClearExceptions = new ExceptionsClear(m_events, node);
            DriveStatusViewModel = new DriveStatusVM(node, fieldViewModelFactory);
            m_firmwareManager = new FirmwareManager();
            //only attempt to create param view models once we have a reference to a drive
            m_node = node;
            // The success flags from TryCreate are discarded. Dispose reaches these view models
            // through null-conditional calls.
            if (m_node != null)
            {
                (_, BusVoltageMeasuredParamViewModel) = paramViewModelFactory.TryCreate(m_node,
                    ParameterKeys.cpmMN_BUS_VOLTAGE_MEASURED, ParamNameFormatEnum.Long, StatusControlVM.BusVoltageDecimalPlaces,
                    StatusControlVM.LabelNameBusVoltage, StatusControlVM.LabelNameBusVoltageUnits);
                (_, PositionParamViewModel) = paramViewModelFactory.TryCreate
                        (m_node, ParameterKeys.cpmMN_PROFILED_POSITION_RT, ParamNameFormatEnum.Long,
                        SignIndicatedCommaSeparatedNoDecimalPlaces, StatusControlVM.LabelNamePosition);
                (_, VelocityParamViewModel) = paramViewModelFactory.TryCreate(m_node,
                    ParameterKeys.cpmMN_VEL_TARGET_RPM_PROFILED_RT, ParamNameFormatEnum.Long, StatusControlVM.SignIndicatedCommaSeparatedNoDecimalPlaces,
                    StatusControlVM.LabelNameVelocity, StatusControlVM.LabelnameVelocityCNTSunits, StatusControlVM.LabelNameVelocityRPMunits);
                (_, RmsPeakParamViewModel) = paramViewModelFactory.TryCreate(m_node,
                    ParameterKeys.cpmAX_TOTAL_CURRENT_PEAK, ParamNameFormatEnum.Long);
                // Either lookup may fail. The code that follows treats a null field as a missing
                // parameter.
                m_node.TryGetParam(ParameterKeys.cpmAX_TOTAL_CURRENT, out m_rmsLevel);
                m_node.TryGetParam(ParameterKeys.cpmAX_TOTAL_CURRENT_SLOW, out m_rmsSlowLevel);
                
                m_rmsLevel?.ValueChanged.AddHandler(UpdateRmsLevel);
                m_rmsSlowLevel?.ValueChanged.AddHandler(UpdateRmsLevel);
                // A direct first call, so RmsCombinedLevel and RmsStage reflect the current
                // readings before any change event.
                UpdateRmsLevel(this, EventArgs.Empty);
                ResetRmsPeak.CanExecuteChanged += RMSMaxCanExecuteChanged;
                // Both tooltip handlers are called once here, with this as sender, so the tooltips
                // match each command's present CanExecute state.
                RMSMaxCanExecuteChanged(this, EventArgs.Empty);
                PositionZero.CanExecuteChanged += PositionZeroCanExecuteChanged;
                PositionZeroCanExecuteChanged(this, EventArgs.Empty);
                
                // EtherCAT drives get EcIoStatusControl; every other platform gets
                // InputStatusControl.
                IoStatusControl = m_node.HardwarePlatform == cliMNOptionReg._hwPlatforms.EtherCAT
                    ? (IIoStatusControl) new EcIoStatusControl() : new InputStatusControl();
                // Also true for non-EtherCAT drives when the software-developer setting is on.
                IsEtherCatOrDeveloper = m_node.HardwarePlatform == cliMNOptionReg._hwPlatforms.EtherCAT
                                        || ClearView.Instance.Settings.SoftwareDeveloper();
                    
                ExceptionsViewModel = new CurrentExceptionsVM(m_node, paramViewModelFactory, fieldViewModelFactory, m_events);
                m_powerType = fieldViewModelFactory.Create(m_node, ParameterKeys.cpmMN_POWER_SUPPLY, "AcPhaseActive", null);
                // The blower bit and the part-number string both feed UpdateBlowerWarning, so a
                // change to either one re-evaluates the warning.
                m_node.TryGetField(ParameterKeys.cpmMN_OPTIONBIT_REG, "UsingBlower", out m_usingBlower);
                m_usingBlower?.ValueChanged.AddHandler(UpdateBlowerWarning);
                m_node.TryGetParam(ParameterKeys.cpmMN_OPTIONBIT_REG_STRING, out m_partNumber);
                m_partNumber?.ValueChanged.AddHandler(UpdateBlowerWarning);
                UpdateBlowerWarning(this, EventArgs.Empty);
                m_powerType.ValueChanged.AddHandler(UpdatePowerType);
                UpdatePowerType(this, EventArgs.Empty);
                // Set only here, so IsConnected is true exactly when a node was supplied.
                IsConnected = true;
            }
        }

        /// <summary>
        /// Uses the larger of the fast and slow RMS values. For example, fast 72 and slow 85 give
        /// 85, which is stage 1. With one parameter missing, the other is used alone; with both
        /// missing, the level is 0.
        /// </summary>
        private void UpdateRmsLevel(object sender, EventArgs args)
        {
            if (m_rmsLevel == null)
            {
                RmsCombinedLevel = m_rmsSlowLevel != null ? m_rmsSlowLevel.Value : 0;
                return;
            }
            RmsCombinedLevel = m_rmsSlowLevel != null ? Math.Max(m_rmsLevel.Value, m_rmsSlowLevel.Value) : m_rmsLevel.Value;
        }

        public IRelayCommand ResetRmsPeak { get; }
        public IRelayCommand PositionZero { get; }
        public IRelayCommand ClearExceptions { get; }
        public IParameterVM BusVoltageMeasuredParamViewModel { get; }
        public IParameterVM VelocityParamViewModel { get; }
        public IParameterVM PositionParamViewModel { get; }
        public IIoStatusControl IoStatusControl { get; }

        public string PositionZeroTooltip { get; private set; }
        public string RMSMaxTooltip { get; private set; }
        public string PowerSourceTooltip { get; private set; }

        private void PositionZeroCanExecuteChanged(object sender, EventArgs e)
        {
            // When zeroing is not allowed, the tooltip is null, so the label shows none.
            PositionZeroTooltip = this.PositionZero.CanExecute(sender) ? "Double-click to set position to zero" : null;
            OnPropertyChanged(nameof(PositionZeroTooltip));
        }

        private void RMSMaxCanExecuteChanged(object sender, EventArgs e)
        {
            RMSMaxTooltip = this.ResetRmsPeak.CanExecute(sender) ? "Click label to reset RMS max" : null;
            OnPropertyChanged(nameof(RMSMaxTooltip));
        }

        /// <summary>
        /// Only ClearPathMC hardware gets a power-source tooltip; on other platforms it stays null.
        /// The text comes from the field view model's State, so it follows the power-supply
        /// parameter.
        /// </summary>
        private void UpdatePowerType(object sender, EventArgs eventArgs)
        {
            if (m_node != null && m_node.HardwarePlatform == cliMNOptionReg._hwPlatforms.ClearPathMC && m_powerType != null)
            {
                PowerSourceTooltip = "Power Source: " + m_powerType.State;
                OnPropertyChanged(nameof(PowerSourceTooltip));
            }
        }

        public IParameterVM RmsPeakParamViewModel { get; }
        public CurrentExceptionsVM ExceptionsViewModel { get; }
        public DriveStatusVM DriveStatusViewModel { get; }
        public bool ShowBlowerWarning 
        { 
            get => m_showBlowerWarning; 
            private set => SetProperty(ref m_showBlowerWarning, value); 
        }

        /// <summary>
        /// Splits the part number on '-' and lets IsActivelyCooledModel judge the tokens. The
        /// warning shows only for such a model whose UsingBlower bit is 0. Any missing input,
        /// including a null part-number value, clears the warning.
        /// </summary>
        private void UpdateBlowerWarning(object sender, EventArgs e)
        {
            if (m_partNumber != null && m_partNumber.Value != null && m_usingBlower != null)
            {
                var tokens = m_partNumber.Value.Split('-');
                ShowBlowerWarning = IsActivelyCooledModel(tokens)
                    && m_usingBlower.Value == 0; // 0 means false, not using blower
            }
            else
            {
                ShowBlowerWarning = false;
            }
        }

        public bool IsConnected { get; }
        public bool IsEtherCatOrDeveloper { get; }
        /// <summary>
        /// The stage is recomputed only when SetProperty reports a changed level. Below 80 gives
        /// stage 0, 80 to 90 inclusive gives 1, and above 90 gives 2. For example, 90.0 is stage 1
        /// and 90.1 is stage 2.
        /// </summary>
        public double RmsCombinedLevel
        {
            get { return m_rmsCombinedLevel; }
            private set
            {
                if (SetProperty(ref m_rmsCombinedLevel, value))
                {
                    if (m_rmsCombinedLevel < StatusControlVM.MID_WARN)
                        RmsStage = 0;
                    else if (m_rmsCombinedLevel <= StatusControlVM.MAX_WARN)
                        RmsStage = 1;
                    else
                        RmsStage = 2;
                }
            }

        }

        /// <summary>
        /// Only the RmsCombinedLevel setter writes this value, so the stage always matches the
        /// level's band.
        /// </summary>
        public int RmsStage
        {
            get { return m_rmsStage; }
            private set { SetProperty(ref m_rmsStage, value); }
        }
        /// <summary>
        /// Read straight from the firmware manager. No change notification is raised for it here.
        /// </summary>
        public bool FwValid { get { return m_firmwareManager.FwValid; } }

        /// <summary>
        /// Repeat calls do nothing because of IsDisposed. Cleanup runs only for an instance built
        /// with a node. It removes every handler the constructor added and disposes the commands,
        /// the view models and the I/O control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing && m_node != null)
                {
                    ResetRmsPeak.Dispose();
                    PositionZero.Dispose();
                    ClearExceptions.Dispose();
                    DriveStatusViewModel.Dispose();
                    m_firmwareManager.Dispose();
                    ExceptionsViewModel?.Dispose();
                    m_rmsLevel?.ValueChanged.RemoveHandler(UpdateRmsLevel);
                    m_rmsSlowLevel?.ValueChanged.RemoveHandler(UpdateRmsLevel);
                    m_usingBlower?.ValueChanged.RemoveHandler(UpdateBlowerWarning);
                    m_partNumber?.ValueChanged.RemoveHandler(UpdateBlowerWarning);
                    ResetRmsPeak.CanExecuteChanged -= RMSMaxCanExecuteChanged;
                    PositionZero.CanExecuteChanged -= PositionZeroCanExecuteChanged;
                    BusVoltageMeasuredParamViewModel?.Dispose();
                    PositionParamViewModel?.Dispose();
                    VelocityParamViewModel?.Dispose();
                    RmsPeakParamViewModel?.Dispose();
                    m_powerType?.ValueChanged.RemoveHandler(UpdatePowerType);
                    m_powerType?.Dispose();
                    IoStatusControl?.Dispose();
                }
            }
        }
    }
}
