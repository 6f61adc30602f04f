/*
 * Mirrors up to two scope monitor channels of one drive node into application parameters, and
 * streams the drive's scope samples to listeners. Each channel pairs firmware amplitude, filter
 * and variable params with a UI amplitude-per-division param. User changes go through
 * SetMonitorState, which writes the shared monitor state to the drive and then rereads it through
 * InitializeMonitor. Amplitude limits are recomputed by GetDefaultMonAmplValues when drive params
 * or the chosen variable change. Samples take two background paths: a reader task started by
 * StartDataAcquisition moves points from the device into a bounded queue, and a notifier task
 * started in the constructor takes them out and raises DataPointEvent, to which GetDataAcqPoints
 * subscribes to wait for motion and then collect a time-based number of samples.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;
using DataAcquisition;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Scope
{
    /// <summary>
    /// Owns one data-acquisition object for one node address. Monitor 0 is required by the
    /// constructor and monitor 1 is optional; whether monitor 1 exists decides the starting
    /// acquisition mode and whether TriggerLevel is created.
    /// </summary>
    public class SwScope : ISwScope, IDisposable
    {
        // 1024 samples across 8 divisions
        private const Int32 DIVISIONS_PER_FULL_SCALE = 8;
        /// <summary>
        /// Bounded capacity of m_dataPoints, so at most 1024 points wait between the reader task
        /// and the notifier task.
        /// </summary>
        private const Int32 DATAPOINT_BUFFER_SIZE = 1024;
        /// <summary>
        /// Upper bound for every index guard below; valid indices are 0 and 1, matching the
        /// two-element arrays.
        /// </summary>
        private const Int32 MAX_NUM_MONITORS = 2;

        // These are temporary units until min/max values are explicitly defined
        private const Double ISC_MONITOR_MAX_VEL = 0x2000; // 8192
        /// <summary>
        /// Scales the velocity minimum (the value returned as min) for the velocity and
        /// PreRASCmdVel cases.
        /// </summary>
        private const Double ISC_MONITOR_MIN_VEL = 4.0;
        /// <summary>
        /// Multiplied by step resolution and divided by encoder density to get the
        /// position-tracking maximum.
        /// </summary>
        private const Double CP_MONITOR_MAX_POSN = 0x8000; // 32768
        // Used to calculate min and max monitor values for ISC
        private const Double DFLT_VEL_RPM = 4000.0;
        private const Double DFLT_ACC_RPM_PER_SEC = 2e4;

        /// <summary>
        /// Raised on the notifier thread with the data point itself as sender and EventArgs.Empty
        /// as args, so handlers must cast sender to IDataAcqPoint and run off the UI thread.
        /// </summary>
        public event EventHandler? DataPointEvent;

        /// <summary>
        /// Lets callers check for subscribers without reaching the event field.
        /// </summary>
        public Boolean DataPointEventHasHandlers => DataPointEvent != null;
        
        /// <summary>
        /// Used only to tag the gap message that DataPointNotifier logs.
        /// </summary>
        private readonly NodeAddress m_nodeAddress;
        private readonly IDataAcquisition m_dataAcquisition;
        /// <summary>
        /// Recreated by StartDataAcquisition each time a new reader task is launched and cancelled
        /// by StopDataAcquisition; it governs only the reader task.
        /// </summary>
        private CancellationTokenSource? m_cancellationTokenSource;
        /// <summary>
        /// Lives as long as the object; only Dispose cancels it, so the notifier keeps running
        /// across start and stop cycles.
        /// </summary>
        private readonly CancellationTokenSource m_notifyCancellationTokenSource;
        // Used for data acquisition in certain AcqModes - See GetDataAcqPoints()
        private TaskCompletionSource<List<IDataAcqPoint>>? m_dataAcqTaskCompletionSource;
        /// <summary>
        /// A null or completed task tells StartDataAcquisition it may launch a new reader;
        /// StopDataAcquisition sets it back to null.
        /// </summary>
        private Task? m_readDataPointsTask;
        /// <summary>
        /// Set true after the device start call returns and false after the device stop call
        /// returns; if the stop call throws, it stays true.
        /// </summary>
        public Boolean DataAcqRunning { get; private set; }

        // This stores the state of the 2 scope monitors
        // The events of each of the params below will update this state
        private readonly IMonitorState[] m_monState = new MonitorState[2];
        // Used for persisting amplitude and filter values for specific scope variables
        public IDictionary<UInt16, IList<ScopeVariableSettings>>? ChannelVarSpecificSettings { get; set; }

        // Queue of data points
        // Used to buffer data points between the firmware stream and the DataPointEvent
        // Max size is DATAPOINT_BUFFER_SIZE
        private readonly BlockingCollection<IDataAcqPoint> m_dataPoints = new BlockingCollection<IDataAcqPoint>(DATAPOINT_BUFFER_SIZE);

        #region Scope Monitor Settings
        // Firmware values
        private readonly ParamApplication<Double>[] m_monAmplitude = new ParamApplication<Double>[2];
        /// <summary>
        /// Index 1 of these arrays stays null when the drive has no second monitor, which is why
        /// callers use null-conditional access.
        /// </summary>
        private readonly ParamApplication<Double>[] m_monFilter = new ParamApplication<Double>[2];
        /// <summary>
        /// Holds the raw UInt16 variable code; it is cast to ScopeVariablesEnum wherever units,
        /// rescaling or limits are looked up.
        /// </summary>
        private readonly ParamApplication<UInt16>[] m_monVariable = new ParamApplication<UInt16>[2];

        // UI values
        public ParamApplication<Double>[] MonitorAmplPerDiv { get; } = new ParamApplication<Double>[2];

        // Stores monitor variable units. Stores both when units are "none" or custom (mixed).
        public IDictionary<ScopeVariablesEnum, cliUnitTypes> ScopeVariableUnits { get; } = new Dictionary<ScopeVariablesEnum, cliUnitTypes>
        {
            {ScopeVariablesEnum.DirectionalTracking, cliUnitTypes.TRACKING_1000x_RPM_PER_CNT},
            {ScopeVariablesEnum.VelCmd, cliUnitTypes.VEL_UNITS_PER_SEC},
            {ScopeVariablesEnum.TrqMeasPeak, cliUnitTypes.TRQ_1000x_PCNT_OF_PEAK},
            {ScopeVariablesEnum.TrqCmdUtil, cliUnitTypes.TRQ_1000x_PCNT_OF_PEAK},
            {ScopeVariablesEnum.VelErrGated, cliUnitTypes.VEL_UNITS_PER_SEC},
            {ScopeVariablesEnum.VelErr, cliUnitTypes.VEL_UNITS_PER_SEC},
            {ScopeVariablesEnum.BusVolts, cliUnitTypes.VOLTS},
            {ScopeVariablesEnum.MaxPhaseVolts, cliUnitTypes.TRQ_1000x_PCNT_OF_PEAK},
            {ScopeVariablesEnum.TrqCmd, cliUnitTypes.TRQ_1000x_PCNT_OF_PEAK},
            {ScopeVariablesEnum.PosnMeas, cliUnitTypes.TRACKING_1000x_RPM_PER_CNT},
            {ScopeVariablesEnum.AccCmd, cliUnitTypes.ACC_UNITS_PER_SEC_SQD},
            {ScopeVariablesEnum.JrkCmd, cliUnitTypes.JRK_ACTUALUNITS},
            {ScopeVariablesEnum.TrqTrackingPeak, cliUnitTypes.TRQ_1000x_PCNT_OF_PEAK},
            {ScopeVariablesEnum.TrqErr, cliUnitTypes.TRQ_1000x_PCNT_OF_PEAK},
            {ScopeVariablesEnum.VelMeas, cliUnitTypes.VEL_UNITS_PER_SEC},
            {ScopeVariablesEnum.Integrator, cliUnitTypes.NONE},
            {ScopeVariablesEnum.DCurrentMeas, cliUnitTypes.TRQ_1000x_PCNT_OF_PEAK},
            {ScopeVariablesEnum.SineR, cliUnitTypes.TRQ_1000x_PCNT_OF_PEAK},
            {ScopeVariablesEnum.VoltsD, cliUnitTypes.TRQ_1000x_PCNT_OF_PEAK},
            {ScopeVariablesEnum.VoltsQ, cliUnitTypes.TRQ_1000x_PCNT_OF_PEAK},
            {ScopeVariablesEnum.CmdVel, cliUnitTypes.VEL_UNITS_PER_SEC},
            {ScopeVariablesEnum.TrqMeas, cliUnitTypes.TRQ_1000x_PCNT_OF_PEAK},
            {ScopeVariablesEnum.PreRASCmdVel, cliUnitTypes.VEL_UNITS_PER_SEC},
            {ScopeVariablesEnum.ECatTargetPosition, cliUnitTypes.TRACKING_1000x_RPM_PER_CNT}
        };

        // Stores the value which needs to be multiplied by monitor amplitude to update the scope state correctly for variables
        // which store data via a scaling factor from original units (bits)
        private IDictionary<ScopeVariablesEnum, Double> ScopeVariableRescaling { get; } = new Dictionary<ScopeVariablesEnum, double>
        {
            {ScopeVariablesEnum.ECatTargetPosition, Int32.MaxValue / 100.0}
        };

        // Params used for calculating default and min/max monitor settings
        private readonly IParameter<Double>? m_sampleRate;
        /// <summary>
        /// These params feed the limit calculation and SampleTimeMs. Any of them can stay unset
        /// when the collection lacks the key; the calculation falls back to fixed values unless all
        /// nine limit params are present.
        /// </summary>
        private readonly IParameter<Double>? m_speedLim;
        private readonly IParamField? m_overSamplingFld;
        private readonly IParameter<Int32>? m_encDens;
        private readonly IParameter<Int32>? m_stepResActive;
        private readonly IParameter<Double>? m_busVMax;
        private readonly IParameter<Double>? m_iMax;
        private readonly IParameter<Double>? m_adcMax;
        private readonly IParamField? m_firmwareType;
        private readonly IParamField? m_hwPlatform;
        /// <summary>
        /// Consulted only by the AcquisitionMode setter, to decide whether MultiMonitor is allowed.
        /// </summary>
        private readonly IFirmwareVersionParam? m_firmwareVersion;

        /// <summary>
        /// The position-tracking minimum depends on this flag, so the setter recomputes limits for
        /// both monitors right after storing it.
        /// </summary>
        private Boolean m_techSupportMode;
        public Boolean TechSupportMode
        {
            get => m_techSupportMode;
            set
            {
                m_techSupportMode = value;
                UpdateMonAmplMinMax(0);
                UpdateMonAmplMinMax(1);
            }
        }


        // Store old values for use to update Ampl 1 max value based on old and new values.
        private Double? m_oldMonAmpl1Value;
        #endregion

        #region Exposed params
        // Exposed params for use with the scope tool
        public ParamApplication<Double> TriggerLevel { get; }
        #endregion
        
        #region Constructor
        /// <summary>
        /// Order matters: each monitor's state object and per-division param must exist before
        /// InitializeMonitor runs, and the value-change handlers are attached after it. The
        /// notifier task is started last, once every field it touches is set.
        /// </summary>
        public SwScope(NodeAddress nodeAddress, IParamCollection paramCollection)
        {
            m_nodeAddress = nodeAddress;

            // The node's multi-address is narrowed to UInt16 for the acquisition library.
            m_dataAcquisition = new DataAcquisition.DataAcquisition((UInt16)m_nodeAddress.MultiAddress);

            // Each lookup that fails leaves its feature disabled rather than stopping
            // construction; later code null-checks every one of these fields.
            paramCollection.TryGetParam(ParameterKeys.sfnTrjCfgBasePeriodUSec, out m_sampleRate);

            paramCollection.TryGetParam(ParameterKeys.sfnHomingIscVelLim, out m_speedLim);

            paramCollection.TryGetField(ParameterKeys.sfnMonitorSamplingControl, "Scope Sampling", out m_overSamplingFld);

            paramCollection.TryGetParam(ParameterKeys.sfnPositionLimitPostCounts, out m_encDens);

            paramCollection.TryGetParam(ParameterKeys.sfnCfgStepResActive, out m_stepResActive);

            paramCollection.TryGetParam(ParameterKeys.sfnLimitOverVolt, out m_busVMax);

            paramCollection.TryGetParam(ParameterKeys.sfnLimitPeakAmps, out m_iMax);

            paramCollection.TryGetParam(ParameterKeys.sfnCfgPhaseAdcCmax, out m_adcMax);

            paramCollection.TryGetField(ParameterKeys.sfnOperationIdentification, "Product", out m_firmwareType);

            paramCollection.TryGetField(ParameterKeys.sfnOperationIdentification, "HwPlatform", out m_hwPlatform);

            // The version param is kept only when the stored base is an IFirmwareVersionParam;
            // otherwise the multi-monitor version gate treats the version as unknown.
            if (paramCollection.TryGetParamBase(ParameterKeys.sfnFirmwareVersion, out var paramBase))
            {
                if (paramBase is IFirmwareVersionParam firmwareVersion)
                {
                    m_firmwareVersion = firmwareVersion;
                }
            }

            // A change to any of these nine params recomputes amplitude limits for both monitors
            // through MonitorMinMaxCalcParamChanged.
            m_sampleRate?.ValueChanged.AddHandler(MonitorMinMaxCalcParamChanged);
            m_speedLim?.ValueChanged.AddHandler(MonitorMinMaxCalcParamChanged);
            m_encDens?.ValueChanged.AddHandler(MonitorMinMaxCalcParamChanged);
            m_stepResActive?.ValueChanged.AddHandler(MonitorMinMaxCalcParamChanged);
            m_busVMax?.ValueChanged.AddHandler(MonitorMinMaxCalcParamChanged);
            m_iMax?.ValueChanged.AddHandler(MonitorMinMaxCalcParamChanged);
            m_adcMax?.ValueChanged.AddHandler(MonitorMinMaxCalcParamChanged);
            m_firmwareType?.ValueChanged.AddHandler(MonitorMinMaxCalcParamChanged);
            m_hwPlatform?.ValueChanged.AddHandler(MonitorMinMaxCalcParamChanged);

            // All three monitor-0 params must exist and have the exact generic types; if any
            // lookup or type test fails, the constructor throws.
            if (paramCollection.TryGetParamBase(ParameterKeys.sfnMonitorAmplitude1, out var monAmplitudeBase0) && monAmplitudeBase0 is ParamApplication<Double> monAmplitude0 &&
                paramCollection.TryGetParamBase(ParameterKeys.sfnMonitorFilter1, out var monFilterBase0) && monFilterBase0 is ParamApplication<Double> monFilter0 &&
                paramCollection.TryGetParamBase(ParameterKeys.sfnMonitorVariable1, out var monVarBase0) && monVarBase0 is ParamApplication<UInt16> monVar0)
            {
                // Created before InitializeMonitor because that method locks on this object and
                // fills it from the drive.
                m_monState[0] = new MonitorState();

                m_monAmplitude[0] = monAmplitude0;
                m_monFilter[0] = monFilter0;
                m_monVariable[0] = monVar0;

                // Attached before InitializeMonitor so the limits it sets on the firmware
                // amplitude are copied, divided by 8, into the per-division param created just
                // below.
                m_monAmplitude[0].MinValueChanged.AddHandler(MonitorAmplitude0_MinChanged);
                m_monAmplitude[0].MaxValueChanged.AddHandler(MonitorAmplitude0_MaxChanged);
                // The UI per-division param shares the firmware param's key, size and units but is
                // a separate object whose value is the full scale divided by 8.
                MonitorAmplPerDiv[0] = new ParamApplication<double>(ParameterKeys.sfnMonitorAmplitude1, m_monAmplitude[0].Size, m_monAmplitude[0].CliUnitTypes)
                {
                    UseMinMax = true
                };
                // Loads the drive's current state while the value-change handlers below are still
                // detached, so this first load cannot trigger a write back to the drive.
                InitializeMonitor(0);

                MonitorAmplPerDiv[0].ValueChanged.AddHandler(AmplPerDiv0_Changed);
                m_monVariable[0].ValueChanged.AddHandler(Monitor0Variable_Changed);
                m_monAmplitude[0].ValueChanged.AddHandler(Monitor0Amplitude_Changed);
                m_monFilter[0].ValueChanged.AddHandler(Monitor0Filter_Changed);
            }
            else
            {
                // Reached when any monitor-0 param is missing or has another type.
                throw new ArgumentNullException("No available monitor channels");
            }

            // The second monitor is optional; its three params are tested the same way as monitor
            // 0's.
            if (paramCollection.TryGetParamBase(ParameterKeys.sfnMultiMonAmplitude1, out var multiMonAmplitudeBase) && multiMonAmplitudeBase is ParamApplication<Double> multiMonAmplitude &&
                paramCollection.TryGetParamBase(ParameterKeys.sfnMultiMonFilter1, out var multiMonFilterBase) && multiMonFilterBase is ParamApplication<Double> multiMonFilter &&
                paramCollection.TryGetParamBase(ParameterKeys.sfnMultiMonVariable1, out var multiMonVariableBase) && multiMonVariableBase is ParamApplication<UInt16> multiMonVariable)
            {
                m_monState[1] = new MonitorState();

                m_monAmplitude[1] = multiMonAmplitude;
                m_monFilter[1] = multiMonFilter;
                m_monVariable[1] = multiMonVariable;

                m_monAmplitude[1].MinValueChanged.AddHandler(MonitorAmplitude1_MinChanged);
                m_monAmplitude[1].MaxValueChanged.AddHandler(MonitorAmplitude1_MaxChanged);
                MonitorAmplPerDiv[1] = new ParamApplication<double>(ParameterKeys.sfnMultiMonAmplitude1, multiMonAmplitude.Size, multiMonAmplitude.CliUnitTypes)
                {
                    UseMinMax = true
                };
                InitializeMonitor(1);
                // Created only for the second monitor, so with one monitor TriggerLevel stays null
                // and the trigger helpers compare against null. UseMinMax is false, so the trigger
                // value is not held to amplitude limits.
                TriggerLevel = new ParamApplication<double>(ParameterKeys.sfnMultiMonAmplitude1, m_monAmplitude[0].Size, multiMonAmplitude.CliUnitTypes) { UseMinMax = false };

                MonitorAmplPerDiv[1].ValueChanged.AddHandler(AmplPerDiv1_Changed);
                // Seeds the previous amplitude so the first Monitor1Amplitude_Changed can compute
                // the trigger's ratio to full scale.
                m_oldMonAmpl1Value = multiMonAmplitude.Value;
                m_monVariable[1].ValueChanged.AddHandler(Monitor1Variable_Changed);
                m_monAmplitude[1].ValueChanged.AddHandler(Monitor1Amplitude_Changed);
                m_monFilter[1].ValueChanged.AddHandler(Monitor1Filter_Changed);
                // Written straight to the acquisition object, so the AcquisitionMode setter's
                // version check and over-sampling field handling are not applied to this starting
                // mode.
                m_dataAcquisition.AcquisitionMode = AcqMode.MultiMonitor;
            }
            else
            {
                m_dataAcquisition.AcquisitionMode = AcqMode.FastReportRate;
            }
            // Backs AcquisitionModeChanged; raised by every call to the AcquisitionMode setter.
            m_acquisitionModeChanged = new WeakEvent<EventArgs>();

            // The notifier runs for the object's lifetime and only delivers points once a reader
            // task started by StartDataAcquisition fills m_dataPoints.
            m_notifyCancellationTokenSource = new CancellationTokenSource();
            var notifyToken = m_notifyCancellationTokenSource.Token;
            Task.Run(() => DataPointNotifier(notifyToken), notifyToken);
        }
        #endregion

        #region Monitor Amplitude Update Functions
        /// <summary>
        /// Shared handler for all nine limit params; recalculates both channels because each
        /// channel's limits may depend on the changed param.
        /// </summary>
        private void MonitorMinMaxCalcParamChanged(Object? sender, EventArgs e)
        {
            UpdateMonAmplMinMax(0);
            UpdateMonAmplMinMax(1);
        }

        // In click of monitor amlititude, update the model state values to reflect 8x the set amplitide. 
        // 8 per division is the conversion on the scope screen
        private void AmplPerDiv0_Changed(Object? sender, EventArgs args)
        {
            // Monitor 0 entry point into the shared per-division logic.
            UpdateAmplitudeForAmplPerDiv(0);
        }
        private void AmplPerDiv1_Changed(Object? sender, EventArgs args)
        {
            UpdateAmplitudeForAmplPerDiv(1);
        }

        /// <summary>
        /// Converts a per-division value to full scale and requests it on the firmware amplitude:
        /// 0.5 per division becomes a request of 4.0. Only a value set while the per-division param
        /// is not initializing is forwarded.
        /// </summary>
        private void UpdateAmplitudeForAmplPerDiv(UInt16 index)
        {
            var monAmplPerDiv = MonitorAmplPerDiv[index];
            if (monAmplPerDiv?.Initializing == false)
            {
                m_monAmplitude[index]?.ValueSetRequest(monAmplPerDiv.Value * DIVISIONS_PER_FULL_SCALE);
            }
        }

        // Update Ampl Per Div one
        private void MonitorAmplitude0_MinChanged(Object? sender, EventArgs args)
        {
            // Keeps monitor 0's per-division minimum in step with the firmware amplitude's
            // minimum.
            UpdateMonAmplPerDivMin(0);
        }

        private void MonitorAmplitude1_MinChanged(Object? sender, EventArgs args)
        {
            UpdateMonAmplPerDivMin(1);
        }

        /// <summary>
        /// Per-division minimum is the firmware minimum divided by 8; a minimum of 0.2 gives 0.025.
        /// Nothing happens while either param is missing or the minimum is null.
        /// </summary>
        private void UpdateMonAmplPerDivMin(UInt16 index)
        {
            var monAmplPerDiv = MonitorAmplPerDiv[index];
            var monAmplMinVal = m_monAmplitude[index]?.MinValue;
            if (monAmplMinVal != null && monAmplPerDiv != null)
            {
                monAmplPerDiv.MinValue = monAmplMinVal.Value / DIVISIONS_PER_FULL_SCALE;
            }
        }

        private void MonitorAmplitude0_MaxChanged(Object? sender, EventArgs args)
        {
            // Keeps monitor 0's per-division maximum in step with the firmware amplitude's
            // maximum.
            UpdateMonAmplPerDivMax(0);
        }

        private void MonitorAmplitude1_MaxChanged(Object? sender, EventArgs args)
        {
            UpdateMonAmplPerDivMax(1);
        }

        /// <summary>
        /// Per-division maximum is the firmware maximum divided by 8; a maximum of 3200 gives 400.
        /// </summary>
        private void UpdateMonAmplPerDivMax(UInt16 index)
        {
            var monAmplPerDiv = MonitorAmplPerDiv[index];
            var monAmplMaxVal = m_monAmplitude[index]?.MaxValue;
            if (monAmplMaxVal != null && monAmplPerDiv != null)
            {
                monAmplPerDiv.MaxValue = monAmplMaxVal.Value / DIVISIONS_PER_FULL_SCALE;
            }
        }
        #endregion

        #region Monitor Initialization
        /// <summary>
        /// Reads the drive's monitor state into m_monState, converts rescaled variables back to
        /// display units, loads all four params with ValueInitialize, then refreshes limits and
        /// units outside the lock. For ECatTargetPosition a drive gain g becomes g × 21474836.47
        /// (Int32.MaxValue / 100).
        /// </summary>
        private void InitializeMonitor(UInt16 index)
        {
            if (index >= MAX_NUM_MONITORS)
            {
                return;
            }

            // Same lock as SetMonitorState, which calls this method while already holding it; a C#
            // lock can be re-entered by the same thread, so that nested call does not block.
            lock (m_monState[index])
            {
                // Now get the monitor state
                m_dataAcquisition.GetMonitorState(index, m_monState[index]);

                // Factor can be 1 in MOST cases. In the case of ECatTargetPosition will be (int.MaxValue/100 degrees)
                // Because we store position across monitor gain + full scale by converting the target
                // position from command posn counts (steps) to degrees first.
                if (ScopeVariableRescaling.TryGetValue((ScopeVariablesEnum) m_monState[index].MonitorVariable, out var factor))
                {
                    m_monState[index].Gain *= factor;
                }

                // Params are loaded with ValueInitialize, so their change handlers see
                // Initializing and skip the write-back path.
                m_monAmplitude[index]?.ValueInitialize(m_monState[index].Gain);
                MonitorAmplPerDiv[index]?.ValueInitialize(m_monState[index].Gain/DIVISIONS_PER_FULL_SCALE);
                m_monFilter[index]?.ValueInitialize(m_monState[index].FilterTC);
                m_monVariable[index]?.ValueInitialize(m_monState[index].MonitorVariable);
            }

            // Limits and units depend on the variable just loaded, so they are refreshed only
            // after the variable param holds the drive's value.
            UpdateMonAmplMinMax(index);
            UpdateMonVarUnits(index);
        }
        #endregion

        #region Update values required on monitor state changes
        /// <summary>
        /// Sets one unit type on the firmware amplitude, the per-division param and, for monitor 1,
        /// the trigger level, so all three display in the same units. Variables missing from
        /// ScopeVariableUnits get cliUnitTypes.NONE.
        /// </summary>
        private void UpdateMonVarUnits(UInt16 index)
        {
            if (index >= MAX_NUM_MONITORS)
            {
                return;
            }

            var monVar = m_monVariable[index];
            var monAmplitude = m_monAmplitude[index];
            var monAmplitudePerDiv = MonitorAmplPerDiv[index];
            if (monVar == null || monAmplitude == null || monAmplitudePerDiv == null)
            {
                return;
            }

            // Any raw code not in the dictionary, including codes outside the enum, takes the else
            // branch.
            var monVarEnum = (ScopeVariablesEnum) monVar.Value;
            if (ScopeVariableUnits.TryGetValue(monVarEnum, out var monUnit))
            {
                monAmplitude.CliUnitTypes = monUnit;
                monAmplitudePerDiv.CliUnitTypes = monUnit;
                if (index == 1 && TriggerLevel != null)
                {
                    TriggerLevel.CliUnitTypes = monUnit;
                }
            }
            else
            {
                // No variable units available for monitor variable, fallback to NONE and use raw units.
                monAmplitude.CliUnitTypes = cliUnitTypes.NONE;
                monAmplitudePerDiv.CliUnitTypes = cliUnitTypes.NONE;
                if (index == 1 && TriggerLevel != null)
                {
                    TriggerLevel.CliUnitTypes = cliUnitTypes.NONE;
                }
            }
        }

        /// <summary>
        /// Runs only when ChannelVarSpecificSettings has a list for this channel index. It resets
        /// the limits for the new variable, then loads that variable's saved amplitude and filter,
        /// or a default amplitude with filter 0 when none is saved. A newly made entry is appended
        /// to the caller's list.
        /// </summary>
        private void LoadMonitorAmplAndFiltSettings(UInt16 index) // monVar changed for the index
        {
            if (index >= MAX_NUM_MONITORS || ChannelVarSpecificSettings == null ||
                !ChannelVarSpecificSettings.ContainsKey(index))
            {
                return;
            }

            var variableSettings = ChannelVarSpecificSettings[index];

            var monVar = m_monVariable[index];
            var monAmplitude = m_monAmplitude[index];
            var monFilter = m_monFilter[index];
            if (monVar == null || monAmplitude == null)
            {
                return;
            }

            // Only min and max are applied now; def is used only when no saved entry exists for
            // the variable.
            var (min, max, def) = GetDefaultMonAmplValues((ScopeVariablesEnum) monVar.Value);
            monAmplitude.MinValue = min;
            monAmplitude.MaxValue = max;
            monAmplitude.UseMinMax = true; // This was intentionally not used above so this clause is added.

            ScopeVariableSettings targetVariableSettings;
            // When several entries share the variable, the first one wins and the rest are
            // ignored.
            if (variableSettings.Any(x => x.Variable == monVar.Value))
            {
                targetVariableSettings = variableSettings.First(x => x.Variable == monVar.Value);
            }
            else
            {
                targetVariableSettings = new ScopeVariableSettings
                {
                    Variable = monVar.Value,
                    Amplitude = def,
                    Filter = 0.0, // Default of 0 filter according to firmware default.
                };
                // Adding the defaults here means the next switch back to this variable finds them
                // saved.
                variableSettings.Add(targetVariableSettings);
            }

            // Loaded with ValueInitialize, so nothing is sent to the drive here; MonVarChanged
            // writes the values through SetMonitorState right after.
            monAmplitude.ValueInitialize(targetVariableSettings.Amplitude);
            monFilter?.ValueInitialize(targetVariableSettings.Filter);
        }
        #endregion

        #region Monitor Amplitude Min and Max Calculation
        /// <summary>
        /// Returns (min, max, default) for a variable's full-scale amplitude, which is the order
        /// callers deconstruct. Without all nine limit params, or for a variable not listed in the
        /// switch, the result is (0.008, Double.MaxValue, 200).
        /// </summary>
        private (Double, Double, Double) GetDefaultMonAmplValues(ScopeVariablesEnum variable)
        {
            Double deflt = 200;

            Double gain = 0.008;

            // Starting at a quarter of Double.MaxValue lets the final multiply by 4 land exactly
            // on Double.MaxValue instead of overflowing to infinity.
            Double full = Double.MaxValue / 4;

            if (m_sampleRate != null && m_encDens != null && m_stepResActive != null && 
                m_busVMax != null && m_iMax != null && m_adcMax != null &&
                m_firmwareType != null && m_hwPlatform != null && m_speedLim != null)
            {
                var stepRes = (Double)m_stepResActive.Value;
                // Converts the base period in microseconds to samples per second: 50 µs gives
                // 20000.
                var sRate = 1e6 / m_sampleRate.Value; //usSampleRate;

                // Local constants used as plain numbers in the cases below: vlim is 100, alim 200,
                // and jlim scaled by 0.1 or 0.01 gives minimums of 0.8 or 0.08.
                const Double vlim = 100.0;
                const Double alim = 200.0;
                const Double jlim = 8.0;

                Double tmplim;

                switch (variable)
                {
                    // Fixed limits: min 8, max 100 × 4 = 400, default 80.
                    case ScopeVariablesEnum.TrqErr:
                    case ScopeVariablesEnum.TrqTrackingPeak:
                    {
                        deflt = 80.0;
                        full = 100.0;
                        gain = 8.0;
                        break;
                    }

                    // Default is 4000 × stepRes / 60000, so stepRes 6400 gives about 426.67. Max
                    // is speed limit / 1000 × 4. Min is 4 × 1000 / sRate when the firmware type
                    // value is 0, otherwise 4 × 250 / sRate; at sRate 20000 that is 0.2 or 0.05.
                    case ScopeVariablesEnum.VelErr:
                    case ScopeVariablesEnum.VelErrServo:
                    case ScopeVariablesEnum.VelMeas:
                    case ScopeVariablesEnum.VelCmd:
                    case ScopeVariablesEnum.Internal1:
                    {
                        deflt = DFLT_VEL_RPM * stepRes / 60000.0;
                        full = m_speedLim.Value / 1000.0;

                        // Original: 0.004
                        // Changed to use Sample Time (8 min, has to scale according to firmware version)

                        gain = ISC_MONITOR_MIN_VEL * ((UInt32) m_firmwareType.Value == 0 ? 1000 : 250) / sRate;
                        break;
                    }

                    // Same default and max as the other velocity variables, with a fixed minimum
                    // of 0.001.
                    case ScopeVariablesEnum.VelErrGated:
                    {
                        deflt = DFLT_VEL_RPM * stepRes / 60000.0;
                        full = m_speedLim.Value / 1000.0;
                        gain = 0.001;
                        break;
                    }

                    // Limits follow the sample rate; at sRate 20000 the minimum is 4 × 20000 ×
                    // 0.004 = 320.
                    case ScopeVariablesEnum.PreRASCmdVel:
                    {
                        deflt = DFLT_VEL_RPM * stepRes / 60000.0;
                        full = 0x1F4000 / sRate;
                        gain = ISC_MONITOR_MIN_VEL * sRate * 0.004;
                        break;
                    }

                    // Default is stepRes × 0.1, max is 32768 × stepRes / encDens × 4, and min is 8
                    // in tech-support mode, otherwise encDens / 100 in integer division. With
                    // stepRes 6400 and encDens 4000, max is 209715.2 and min is 40; an encDens of
                    // 150 gives min 1.
                    case ScopeVariablesEnum.PosnErr:
                    case ScopeVariablesEnum.DirectionalTracking:
                    case ScopeVariablesEnum.CouplingErr:
                    case ScopeVariablesEnum.DirMtrTracking:
                    case ScopeVariablesEnum.DirLdTracking:
                    {
                        deflt = m_stepResActive.Value * 0.1;
                        full = CP_MONITOR_MAX_POSN * stepRes / m_encDens.Value;
                        gain = TechSupportMode ? 8 : (m_encDens.Value / 100); // One count
                        break;
                    }

                    // Default 100 and max 200 × 4 = 800; min is not set here, so it keeps the
                    // 0.008 fallback.
                    case ScopeVariablesEnum.SineR:
                    case ScopeVariablesEnum.CosR:
                    {
                        deflt = vlim;
                        full = alim;
                        break;
                    }

                    // The per-division limit is 400 × ADC max / peak amps, or 100 when peak amps
                    // is not above 0.001, which avoids dividing by a near-zero value. With ADC max
                    // 10 and peak amps 20 that is 200, so max is 200 × 8 × 4 = 6400; min 0.8,
                    // default 200.
                    case ScopeVariablesEnum.TrqMeas:
                    case ScopeVariablesEnum.DCurrentMeas:
                    {
                        tmplim = vlim;
                        if (m_iMax.Value > 0.001)
                        {
                            tmplim = 400.0 * m_adcMax.Value / m_iMax.Value;
                        }

                        deflt = alim;
                        full = tmplim * DIVISIONS_PER_FULL_SCALE;
                        gain = jlim * 0.1;
                        break;
                    }

                    // Fixed limits: max 100 × 8 × 4 = 3200, min 0.8, default 200.
                    case ScopeVariablesEnum.TrqCmd:
                    case ScopeVariablesEnum.Calibrate:
                    case ScopeVariablesEnum.AnalogIn:
                    case ScopeVariablesEnum.TrqCmdUtil:
                    {
                        tmplim = vlim;

                        deflt = alim;
                        full = tmplim * DIVISIONS_PER_FULL_SCALE;
                        gain = jlim * 0.1;
                        break;
                    }

                    // Max 2^23 × 4 = 33554432, min 8, default 100000.
                    case ScopeVariablesEnum.PosnMeas:
                    {
                        deflt = 100000.0;
                        full = Math.Pow(2, 23); // SFND_MONITOR_MAX_POSN_SIZE
                        gain = 8.0;
                        break;
                    }

                    // Max is 8192 × 1e18 / (sRate³ × 1e6) × 4; at sRate 20000 that is 8192 × 1e18
                    // / 8e18 × 4 = 4096. Min 0.08, default 10000.
                    case ScopeVariablesEnum.JrkCmd:
                    {
                        deflt = 10000.0;
                        full = ISC_MONITOR_MAX_VEL * Math.Pow(1e6, 3) / (Math.Pow(sRate, 3) * 1e6);
                        gain = jlim * 0.01;
                        break;
                    }

                    // With stepRes 6400 the default is 0.02 × 6400 / 60 ≈ 2.13 and the max is
                    // about 2133.33 × 4 ≈ 8533.33; min 0.08.
                    case ScopeVariablesEnum.AccCmd:
                    {
                        deflt = 0.02 * stepRes / 60.0;
                        full = stepRes * 333333.3333333333 / 1e6;
                        gain = jlim * 0.01;
                        break;
                    }

                    // Max 2^31 × 4 = 8589934592, min 8, default 200000.
                    case ScopeVariablesEnum.Integrator:
                    {
                        deflt = 200000.0;
                        full = Math.Pow(2, 31); // SFND_MONITOR_MAX_POSN_SIZE
                        gain = 8.0;
                        break;
                    }

                    // Fixed limits: max 400, min 0.08, default 200.
                    case ScopeVariablesEnum.CmdVel:
                    case ScopeVariablesEnum.SgnCmdStep:
                    {
                        deflt = 200.0;
                        full = 100.0;
                        gain = jlim * 0.01;
                        break;
                    }

                    // Default is 900 when the hardware platform field reads 1, otherwise 200; max
                    // is the over-voltage limit × 4, min 8.
                    case ScopeVariablesEnum.BusVolts:
                    {
                        deflt = (UInt32) m_hwPlatform.Value == 1 ? 900 : 200;
                        full = m_busVMax.Value;
                        gain = DIVISIONS_PER_FULL_SCALE;
                        break;
                    }

                    // Fixed limits: max 400, min 8, default 200.
                    case ScopeVariablesEnum.MaxPhaseVolts:
                    {
                        deflt = 200.0;
                        full = 100.0;
                        gain = DIVISIONS_PER_FULL_SCALE;
                        break;
                    }
                }
            }

            // Every max is the computed full value times 4, and the first element, held in the
            // gain variable, is returned as the minimum.
            return (gain, full * 4, deflt);
        }
        #endregion

        #region Monitor Variable


        // On monitor variable change, change monitor amplitude unit, load the saved amplitude/filter if set
        // for the variable and set monitor from the new amplitude value
        private void Monitor0Variable_Changed(Object? sender, EventArgs args)
        {
            // Variable changes raised while the param is initializing, such as the reload inside
            // InitializeMonitor, are ignored so a drive read does not turn into a drive write.
            if (sender is ParamApplication<UInt16> monVarApp && monVarApp.Initializing == true)
            {
                return;
            }
            MonVarChanged(0);
        }

        private void Monitor1Variable_Changed(Object? sender, EventArgs args)
        {
            if (sender is ParamApplication<UInt16> monVarApp && monVarApp.Initializing == true)
            {
                return;
            }
            MonVarChanged(1);
        }

        #region Monitor Amplitude events
        /// <summary>
        /// Order matters: units first, then the limits and saved amplitude and filter for the new
        /// variable, then SetMonitorState writes all three to the drive and rereads what it
        /// accepted.
        /// </summary>
        private void MonVarChanged(UInt16 index)
        {
            UpdateMonVarUnits(index);
            LoadMonitorAmplAndFiltSettings(index);
            SetMonitorState(index);
        }
        
        private void Monitor0Amplitude_Changed(Object? sender, EventArgs args)
        {
            UpdateAmplitudeSettings(0);
        }

        /// <summary>
        /// Keeps the trigger at the same fraction of monitor 1's full scale. With trigger 2 and an
        /// old amplitude of 8 the ratio is 0.25, so a new amplitude of 16 requests trigger 4, and
        /// 16 becomes the stored old value. This runs even while the amplitude is initializing, so
        /// drive rereads also move the trigger.
        /// </summary>
        private void Monitor1Amplitude_Changed(Object? sender, EventArgs args)
        {
            var newRatio = (TriggerLevel?.Value) / m_oldMonAmpl1Value;
            var triggerPerDivision = m_monAmplitude[1]?.Value;
            if (newRatio != null && triggerPerDivision != null)
            {
                TriggerLevel?.ValueSetRequest((Double) (triggerPerDivision * newRatio));
            }

            m_oldMonAmpl1Value = triggerPerDivision;

            UpdateAmplitudeSettings(1);
        }

        /// <summary>
        /// Only changes made while the amplitude is not initializing are saved per variable and
        /// written to the drive.
        /// </summary>
        private void UpdateAmplitudeSettings(UInt16 index)
        {
            if (m_monAmplitude[index]?.Initializing == false)
            {
                UpdatePersistedAmplitudeSetting(index);
                SetMonitorState(index);
            }
        }
        #endregion

        #region Monitor filters events
        private void Monitor0Filter_Changed(Object? sender, EventArgs args)
        {
            // Monitor 0 entry point into the shared filter logic.
            UpdateFilterSettings(0);
        }

        private void Monitor1Filter_Changed(Object? sender, EventArgs args)
        {
            UpdateFilterSettings(1);
        }

        /// <summary>
        /// Mirrors UpdateAmplitudeSettings for the filter: skipped while initializing, otherwise
        /// saved per variable and written to the drive.
        /// </summary>
        private void UpdateFilterSettings(UInt16 index)
        {
            if (m_monFilter[index]?.Initializing == false)
            {
                UpdatePersistedFilterSetting(index);
                SetMonitorState(index);
            }
        }


        /// <summary>
        /// Stores the current amplitude under the current variable in this channel's settings list.
        /// The first matching entry is updated; if none matches, a new entry holding only variable
        /// and amplitude is appended. Nothing is stored when the channel has no list.
        /// </summary>
        private void UpdatePersistedAmplitudeSetting(UInt16 index)
        {
            if (index >= MAX_NUM_MONITORS || ChannelVarSpecificSettings == null ||
                !ChannelVarSpecificSettings.ContainsKey(index))
            {
                return;
            }

            var monVar = m_monVariable[index];
            var monAmplitude = m_monAmplitude[index];
            var variableSettings = ChannelVarSpecificSettings[index];
            if (monVar != null && monAmplitude != null)
            {
                if (variableSettings.Any(x => x.Variable == monVar.Value))
                {
                     variableSettings.First(x => x.Variable == monVar.Value).Amplitude = (Double) monAmplitude.Value;
                }
                else
                {
                    var targetVariableSetting = new ScopeVariableSettings
                    {
                        Variable = monVar.Value, 
                        Amplitude = (Double) monAmplitude.Value
                    };

                    variableSettings.Add(targetVariableSetting);
                }
            }
        }

        /// <summary>
        /// Same as the amplitude version but for the filter time constant; a new entry holds only
        /// variable and filter.
        /// </summary>
        private void UpdatePersistedFilterSetting(UInt16 index)
        {
            if (index >= MAX_NUM_MONITORS || ChannelVarSpecificSettings == null ||
                !ChannelVarSpecificSettings.ContainsKey(index))
            {
                return;
            }

            var monVar = m_monVariable[index];
            var monFilter = m_monFilter[index];
            var variableSettings = ChannelVarSpecificSettings[index];
            if (monVar != null && monFilter != null)
            {
                if (variableSettings.Any(x => x.Variable == monVar.Value))
                {
                    variableSettings.First(x => x.Variable == monVar.Value).Filter = (Double) monFilter.Value;
                }
                else
                {
                    var targetVariableSetting = new ScopeVariableSettings
                    {
                        Variable = monVar.Value,
                        Filter = (Double) monFilter.Value
                    };

                    variableSettings.Add(targetVariableSetting);
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Copies the three params into m_monState, divides the amplitude by any rescale factor
        /// (the inverse of InitializeMonitor), writes the state to the drive, then rereads it so
        /// the params show what the drive holds. For ECatTargetPosition an amplitude A is sent as A
        /// / 21474836.47.
        /// </summary>
        private void SetMonitorState(UInt16 index)
        {
            if (index >= MAX_NUM_MONITORS)
            {
                return;
            }

            // InitializeMonitor at the end takes this same lock again on the same thread, which C#
            // allows.
            lock (m_monState[index])
            {
                var monVar = m_monVariable[index];
                var monAmplitude = m_monAmplitude[index];
                var monFilter = m_monFilter[index];

                // When any of the three params is missing, the previously stored state is sent to
                // the drive unchanged.
                if (monFilter != null && monVar != null && monAmplitude != null)
                {
                    // Setting amplitude on the scope requires the state be set with full width of 8 divisions.
                    // 8 per division is the conversion on the scope screen. Hence updating the ampl per div also.
                    var stateSetAmplVal = monAmplitude.Value;
                    if (ScopeVariableRescaling.TryGetValue((ScopeVariablesEnum) monVar.Value, out var scaling))
                    {
                        stateSetAmplVal /= scaling;
                    }

                    // Refreshed with ValueInitialize, not ValueSetRequest, so the per-division
                    // value follows the new amplitude (full scale / 8) without this method issuing
                    // another amplitude request.
                    MonitorAmplPerDiv[index]?.ValueInitialize(monAmplitude.Value / DIVISIONS_PER_FULL_SCALE);
                    m_monState[index].FilterTC = monFilter.Value;
                    m_monState[index].Gain = stateSetAmplVal;
                    m_monState[index].MonitorVariable = monVar.Value;
                }

                try
                {
                    // Any exception from the drive write is swallowed, and the reread below then
                    // restores the params to the drive's actual values.
                    m_dataAcquisition.SetMonitorState(index, m_monState[index]);
                }
                catch
                {
                    /*If monitorvariable/monitor state read out of range, command error is thrown*/
                }

                // Afterwards, re-initialize everything from the drive, where things are now set
                InitializeMonitor(index);
            }
        }

        /// <summary>
        /// Starts device streaming, then launches a reader task with a fresh token only if none is
        /// running, so repeated calls do not create parallel readers. If the device start throws,
        /// the exception reaches the caller and no reader is launched.
        /// </summary>
        public void StartDataAcquisition() // Used in readme scope
        {
            try
            {
                m_dataAcquisition.StartDataAcquisition();
                DataAcqRunning = true;

                // A reader whose token was cancelled finishes on its own; this check lets a
                // restart after StopDataAcquisition create a new one.
                if (m_readDataPointsTask == null || m_readDataPointsTask.IsCompleted)
                {
                    m_cancellationTokenSource = new CancellationTokenSource();
                    var token = m_cancellationTokenSource.Token;
                    m_readDataPointsTask = Task.Run(() => ReadDataPoints(token), token);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #region Data Capturing
        /// <summary>
        /// Loads the variable and filter without requests, updates units and the saved filter, and
        /// sends only the full-scale amplitude as a request. The variable and filter reach the
        /// drive when a later SetMonitorState copies them. Callers must pass 0 or 1, since the
        /// arrays hold two entries.
        /// </summary>
        public void ChangeMonState(UInt16 index, ScopeVariablesEnum newVar, Double fullScale, Double filterTC = 0.0)
        {
            m_monVariable[index]?.ValueInitialize((UInt16)newVar);
            m_monFilter[index]?.ValueInitialize(filterTC);

            UpdateMonVarUnits(index);
            UpdatePersistedFilterSetting(index);

            m_monAmplitude[index]?.ValueSetRequest(fullScale);
        }

        /// <summary>
        /// Cancels any earlier capture, then returns a task completed by a local DataPointEvent
        /// handler. The sample count is the capture time divided by SampleTimeMs, truncated: 100 ms
        /// at 0.1 ms gives 1000 points. Streaming starts here if it is not already running and is
        /// stopped once the count is reached.
        /// </summary>
        private Task<List<IDataAcqPoint>> GetDataAcqPoints(Double captureTimeMs, IProgress<Boolean> readyToTrigger, Boolean waitForMotion = true)
        {
            CancelDataAcqTask();

            var completionSource = m_dataAcqTaskCompletionSource = new TaskCompletionSource<List<IDataAcqPoint>>();

            // A capture time shorter than one sample gives 0, and the task then completes with the
            // first captured point, since a count of 1 already satisfies the check.
            var targetSamples = (Int32) (captureTimeMs / SampleTimeMs);
            var points = new List<IDataAcqPoint>(targetSamples);

            var triggerArmed = false;
            // Reports not-ready before subscribing, so the caller's progress starts from false on
            // every capture.
            readyToTrigger.Report(triggerArmed);

            if (!DataAcqRunning)
            {
                StartDataAcquisition();
            }

            // Allowing the start capture to trigger immediately based on the pause of moves.
            var triggerDetected = !waitForMotion;
            
            // Local handler run on the notifier thread; it closes over completionSource, points
            // and the two trigger flags, so each capture has its own state.
            void NewDataPointForTask(Object? sender, EventArgs args)
            {
                try
                {
                    // A capture cancelled by CancelDataAcqTask unsubscribes here when the next
                    // point arrives.
                    if (completionSource.Task.IsCompleted)
                    {
                        DataPointEvent -= NewDataPointForTask;
                        return;
                    }

                    if (sender is IDataAcqPoint newPoint)
                    {
                        // Trigger sequence while waiting for motion: a point not in a pending,
                        // starting, running or at-speed state arms the trigger and reports true;
                        // the first moving point after that fires the trigger and reports false.
                        // Moving points seen before any idle point are ignored, and the firing
                        // point itself is not captured.
                        if (!triggerDetected)
                        {
                            // Ignore old samples
                            if (newPoint.MoveState == MoveStates.MOVE_STATUS_PEND_MOVE ||
                                newPoint.MoveState == MoveStates.MOVE_STATUS_STARTING_MOVE ||
                                newPoint.MoveState == MoveStates.MOVE_STATUS_RUNNING ||
                                newPoint.MoveState == MoveStates.MOVE_STATUS_AT_SPEED)
                            {
                                if (triggerArmed)
                                {
                                    triggerDetected = triggerArmed;
                                    triggerArmed = false;
                                    readyToTrigger.Report(triggerArmed);
                                }
                            }
                            else
                            {
                                triggerArmed = true;
                                readyToTrigger.Report(triggerArmed);
                            }
                        }
                        else
                        {
                            // Capture starts with the point after the trigger, or with the first
                            // point when waitForMotion is false.
                            points.Add(newPoint);
                            if (points.Count >= targetSamples)
                            {
                                DataPointEvent -= NewDataPointForTask;
                                StopDataAcquisition();
                                // TrySetResult is used because the task may already have been
                                // cancelled by CancelDataAcqTask.
                                completionSource.TrySetResult(points);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any error in the handler faults the capture task, detaches the handler and
                    // stops streaming.
                    completionSource.SetException(e);
                    DataPointEvent -= NewDataPointForTask;
                    StopDataAcquisition();
                }
            }

            // Points raised before this subscription are not seen by this capture.
            DataPointEvent += NewDataPointForTask;
            // Returns the task of the source just stored in the field, which a later call replaces
            // after cancelling it.
            return m_dataAcqTaskCompletionSource.Task;
        }

        /// <summary>
        /// Cancels a pending capture task; the handler detaches on the next point. Streaming is not
        /// stopped here. Errors from the cancel call are logged as exception events rather than
        /// thrown.
        /// </summary>
        public void CancelDataAcqTask() // Used in readme scope
        {
            if (m_dataAcqTaskCompletionSource == null)
            {
                return;
            }

            try
            {
                if (!m_dataAcqTaskCompletionSource.Task.IsCompleted)
                {
                    m_dataAcqTaskCompletionSource?.SetCanceled(); // No longer listening to new data points
                }
            }
            catch (Exception e)
            {
                // I don't think its necessary to bother the user with these I think.
                EventCollection.Instance.Add(new ExceptionEvent(e));
            }
        }

        #region Interface
        /// <summary>
        /// Explicit interface member that forwards to GetDataAcqPoints and returns the same task.
        /// </summary>
        Task<List<IDataAcqPoint>> ISwScope.StartDataAcqTask(Double captureTimeMs, IProgress<Boolean> readyToTrigger, Boolean waitForMotion)
        {
            var task = GetDataAcqPoints(captureTimeMs, readyToTrigger, waitForMotion);
            task.GetAwaiter().OnCompleted(() =>
            {
            });
            return task;
        }
        #endregion
        #endregion

        #region Reading data from device
        /// <summary>
        /// Polls the device until the token is cancelled. It moves available points into
        /// m_dataPoints with the library call and sleeps 10 ms when none are available or a read
        /// fails, so an idle reader wakes about 100 times a second. Read errors are logged, and
        /// other exceptions in the loop are ignored.
        /// </summary>
        private void ReadDataPoints(CancellationToken token) // Used in StartDataAcquisition (Task.Run)
        {
            try
            {
                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                    return;
                }

                // Collect the points as fast as we can
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        if (m_dataAcquisition.DataAcqPointsAvailable() > 0)
                        {
                            try
                            {
                                m_dataAcquisition.GetDataAcqPoints(m_dataPoints);
                            }
                            catch (Exception e)
                            {
                                EventCollection.Instance.Add(new ExceptionEvent(e));
                                Thread.Sleep(10);
                            }
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }
                    }
                    catch (Exception)
                    {
                        // Do nothing.
                    }
                }

                // Turns a normal loop exit into the OperationCanceledException that the catch
                // below absorbs.
                token.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                //Task cancelled
            }
        }

        /// <summary>
        /// Takes points from the queue with a 5 ms timeout, sleeping 10 ms after each empty take.
        /// Invalid points are logged as a gap message and replaced by an EmptyDataAcqPoint built
        /// from them before the event is raised. A cancelled TryTake is caught inside the loop, and
        /// the loop then exits on the token check.
        /// </summary>
        private void DataPointNotifier(CancellationToken token) // Used in constructor (Task.Run)
        {
            try
            {
                if (token.IsCancellationRequested)
                {
                    token.ThrowIfCancellationRequested();
                }

                // Collect the points as fast as we can
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        if (m_dataPoints.TryTake(out var point, 5, token))
                        {
                            if (!point.Valid)
                            {
                                EventCollection.Instance.Add(new MessageEvent("Data acquisition gap in the stream due to invalid sequence.", m_nodeAddress, EventSeverity.Message));

                                //Replacement for gap data
                                point = new EmptyDataAcqPoint(point);
                            }

                            // Handlers run one after another on this thread, and any exception
                            // they throw is caught by the inner catch, so one failing handler does
                            // not stop delivery of later points.
                            DataPointEvent?.Invoke(point, EventArgs.Empty);
                        }
                        else
                        {
                            // The sleep comes on top of the 5 ms take timeout, so an empty queue
                            // is checked about every 15 ms.
                            Thread.Sleep(10);
                        }
                    }
                    catch (Exception)
                    {
                        // Do nothing.
                    }
                }

                token.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                //Task cancelled
            }
        }
        #endregion

        #region Setting and Getting AcqMode
        /// <summary>
        /// Stops device streaming and cancels the reader task. Device stop errors are swallowed,
        /// leaving DataAcqRunning true. The notifier keeps running, so points still queued are
        /// raised after the stop unless ClearDataPoints drains them.
        /// </summary>
        public void StopDataAcquisition() // Used in readme scope
        {
            try
            {
                m_dataAcquisition.StopDataAcquisition();
                DataAcqRunning = false;
            }
            catch (Exception)
            {
                // Do nothing.
            }

            m_cancellationTokenSource?.Cancel();
            
            // Clearing the reference lets the next StartDataAcquisition launch a new reader
            // without waiting for the old one to finish.
            m_readDataPointsTask = null;
        }

        /// <summary>
        /// Over-sampling streaming is not a device mode: it is reported when the device is in
        /// FastReportRate and the sampling field reads 1.
        /// </summary>
        public AcqMode AcquisitionMode
        {
            get
            {
                if (m_overSamplingFld != null && 
                    m_overSamplingFld.Value == 1 &&
                    m_dataAcquisition.AcquisitionMode == AcqMode.FastReportRate)
                {
                    return AcqMode.OverSamplingStreaming;
                }

                return m_dataAcquisition.AcquisitionMode;
            }
            // OverSamplingStreaming is sent to the device as FastReportRate with the sampling
            // field requested to 1, and any other mode requests 0. Without the field, the
            // requested mode passes through unchanged. The change event is raised on every set,
            // even if the mode did not change.
            set
            {
                var acqMode = value;
                if (m_overSamplingFld != null)
                {
                    if (value == AcqMode.OverSamplingStreaming)
                    {
                        acqMode = AcqMode.FastReportRate;

                        // Trying to use over sampling
                        m_overSamplingFld.ValueSetRequest(1);
                    }
                    else
                    {
                        m_overSamplingFld.ValueSetRequest(0);
                    }
                }

                if (acqMode == AcqMode.MultiMonitor)
                {
                    // Lifted comparison: an unknown version gives null, and null < 2 is false, so
                    // MultiMonitor is kept when the version is unknown.
                    if (m_firmwareVersion?.Major < 2)
                    {
                        // Older firmware doesn't support multimonitoring.
                        acqMode = AcqMode.FastReportRate;
                    }
                }

                m_dataAcquisition.AcquisitionMode = acqMode;
                m_acquisitionModeChanged.Invoke(this, EventArgs.Empty);
            }
        }

        private readonly WeakEvent<EventArgs> m_acquisitionModeChanged;
        public IWeakEvent<EventArgs> AcquisitionModeChanged => m_acquisitionModeChanged;

        /// <summary>
        /// Milliseconds per sample are divider × base period in µs / 1000. At 50 µs that is 0.2 ms
        /// for MultiMonitor, 0.1 ms for FastReportRate and 0.05 ms with over-sampling. Without the
        /// sample-rate param it returns 1.
        /// </summary>
        public Double SampleTimeMs
        {
            // These need to be kept in sync with the firmware.
            get
            {
                var divider = AcquisitionMode switch
                {
                    AcqMode.MultiMonitor => 4,  // Multimon
                    AcqMode.OverSamplingStreaming => 1, // Over sampling load shaper
                    AcqMode.FastReportRate when m_overSamplingFld != null && m_overSamplingFld.Value == 1 => 1, // Over sampling load shaper
                    AcqMode.FastReportRate => 2, // FRR
                    _ => 1
                };

                if (m_sampleRate != null)
                {
                    return 1000 * divider * m_sampleRate.Value / 1e6;
                }

                return 1;
            }

        }

        // Helpers
        public UInt32 DataAcqPointsAvailable() => m_dataAcquisition.DataAcqPointsAvailable();

        /// <summary>
        /// Compares the raw value of trace 2 with the trigger level divided by monitor 1's full
        /// scale: trigger 4 and amplitude 16 give 0.25, so a trace value of 0.2 is below. When
        /// TriggerLevel or monitor 1 is missing, the threshold is null and the lifted comparison
        /// returns false.
        /// </summary>
        public Boolean IsBelowTriggerLevel(IDataAcqPoint point)
        {
            var triggerScaled = point.get_TraceValue(2);
            var newVal = (TriggerLevel?.Value) / m_monAmplitude[1]?.Value;
            return triggerScaled < newVal;
        }

        /// <summary>
        /// Same threshold as IsBelowTriggerLevel; it also returns false when the threshold is null,
        /// so both checks can be false at once.
        /// </summary>
        public Boolean IsAboveTriggerLevel(IDataAcqPoint point)
        {
            var triggerScaled = point.get_TraceValue(2);
            var newVal = (TriggerLevel?.Value) / m_monAmplitude[1]?.Value;
            return triggerScaled > newVal;
        }
        #endregion

        // Udpates UI values of the monitor amplitude based on chosen monitor variable
        private void UpdateMonAmplMinMax(UInt16 index)
        {
            if (index >= MAX_NUM_MONITORS)
            {
                return;
            }

            // Applies only min and max; the default is discarded. Setting them raises the min/max
            // handlers, which copy the limits, divided by 8, to the per-division param.
            var monVar = m_monVariable[index];
            var monAmplitude = m_monAmplitude[index];

            if (monVar != null && monAmplitude != null)
            {
                Double min, max;
                // Update firmware amplitude min/max
                (min, max, _) = GetDefaultMonAmplValues((ScopeVariablesEnum) monVar.Value);

                monAmplitude.MinValue = min;
                monAmplitude.MaxValue = max;
                // Enabled after both limits are set, so the value is checked only against the new
                // pair.
                monAmplitude.UseMinMax = true; // This was intentionally not used above so this clause is added.
            }
        }


        /// <summary>
        /// Drains the queue without blocking; a point the notifier takes at the same moment is
        /// still raised.
        /// </summary>
        public void ClearDataPoints()
        {
            while (m_dataPoints.TryTake(out _)) ;
        }

        #region IDisposable
        /// <summary>
        /// Stops the reader and pending capture first, then cancels the notifier, disposes both
        /// token sources, drops all DataPointEvent subscribers and removes the handlers attached to
        /// the firmware and limit params. The drive's monitor state is left as it is.
        /// </summary>
        public void Dispose()
        {
            StopDataAcquisition();
            CancelDataAcqTask();
            
            // Cancelled before disposal so the notifier's loop sees the request and exits.
            m_notifyCancellationTokenSource.Cancel();
            m_notifyCancellationTokenSource.Dispose();
            m_cancellationTokenSource?.Dispose();
            DataPointEvent = null;

            m_acquisitionModeChanged.Dispose();

            // Monitor 0 events
            m_monAmplitude[0]?.MinValueChanged.RemoveHandler(MonitorAmplitude0_MinChanged);
            m_monAmplitude[0]?.MaxValueChanged.RemoveHandler(MonitorAmplitude0_MaxChanged);

            m_monVariable[0]?.ValueChanged.RemoveHandler(Monitor0Variable_Changed);
            m_monAmplitude[0]?.ValueChanged.RemoveHandler(Monitor0Amplitude_Changed);
            m_monFilter[0]?.ValueChanged.RemoveHandler(Monitor0Filter_Changed);

            // Monitor 1 events
            m_monAmplitude[1]?.MinValueChanged.RemoveHandler(MonitorAmplitude1_MinChanged);
            m_monAmplitude[1]?.MaxValueChanged.RemoveHandler(MonitorAmplitude1_MaxChanged);

            m_monVariable[1]?.ValueChanged.RemoveHandler(Monitor1Variable_Changed);
            m_monAmplitude[1]?.ValueChanged.RemoveHandler(Monitor1Amplitude_Changed);
            m_monFilter[1]?.ValueChanged.RemoveHandler(Monitor1Filter_Changed);

            // Tracked param events

            m_sampleRate?.ValueChanged.RemoveHandler(MonitorMinMaxCalcParamChanged);
            m_speedLim?.ValueChanged.RemoveHandler(MonitorMinMaxCalcParamChanged);
            m_encDens?.ValueChanged.RemoveHandler(MonitorMinMaxCalcParamChanged);
            m_stepResActive?.ValueChanged.RemoveHandler(MonitorMinMaxCalcParamChanged);
            m_busVMax?.ValueChanged.RemoveHandler(MonitorMinMaxCalcParamChanged);
            m_iMax?.ValueChanged.RemoveHandler(MonitorMinMaxCalcParamChanged);
            m_adcMax?.ValueChanged.RemoveHandler(MonitorMinMaxCalcParamChanged);
            m_firmwareType?.ValueChanged.RemoveHandler(MonitorMinMaxCalcParamChanged);
            m_hwPlatform?.ValueChanged.RemoveHandler(MonitorMinMaxCalcParamChanged);

        }
        #endregion

        // Reload the monitor settings on the drive, if the monitor settings change elsewhere.
        // To keep the UI/Model monitor state in sync.
        public void ReloadMonState()
        {
            // A null state marks a monitor the constructor did not set up, so only configured
            // monitors are reread from the drive.
            if (m_monState[0] != null)
            {
                InitializeMonitor(0);
            }
            if (m_monState[1] != null)
            {
                InitializeMonitor(1);
            }
        }
    }
}
