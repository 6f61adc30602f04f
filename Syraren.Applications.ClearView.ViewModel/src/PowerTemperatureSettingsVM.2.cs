/*
 * Builds the view model for a node's power and temperature settings window: bus and temperature
 * parameter view models, plus alert and mask bit fields, all created through injected factories.
 * Several power-status fields feed the composed PowerType and BusVMeasured strings. Their
 * ValueChanged events, together with the node's access-level and enable-request events, become
 * PropertyChanged notifications so bound views re-read the computed properties. Dispose detaches
 * the handlers attached in the constructor and disposes the created view models, so an instance
 * keeps reacting to node events until disposed.
 */
using System;
using System.Collections.Generic;

using sFndCLIWrapper;

using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Events;

using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Field;

using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class PowerTemperatureSettingsVM : ObservableObject, IRebindToActiveNode
    {
        // Resource strings
        private const string RES_PWR_SRC = "Power Source: ";
        private const string RES_PWR_DC = "DC";
        private const string RES_24V_PRES = " + 24V Logic Power";
        private const string RES_COMMON_LPB_CAPTION = "Logic Power Backup";
        /// <summary>
        /// {0} receives either an empty string or "DC " and {1} the measured bus voltage value; see
        /// BusVMeasured.
        /// </summary>
        private const string BUS_V_MEASURED_FORMAT = "Measured {0}Bus Voltage (VDC): {1}";
        // Caption
        private const string LOW_VOLTAGE_THRESHOLD_LABEL = "Low Voltage Exception Threshold";
        private const string BUS_CURRENT_TRIP_LABEL = "Bus Current Trip Point";
        private const string AC_LOSS_DELAY_LABEL = "Delay before AC Loss Exception";
        private const string AC_WIRE_ERROR_DELAY_LABEL = "Delay before AC Wiring Error Exception";
        private const string MAX_TEMP_LABEL = "Maximum Drive Temperature";
        private const string MEASURED_TEMP_LABEL = "Measured Drive Temperature";

        // Parameters
        private readonly Dictionary<ParameterKeys, IParameterVM> m_paramDict;  // Keeps track of all created ParamVMs for this window
        /// <summary>
        /// Taken from the DC-only minimum when the node has it, otherwise from the general minimum;
        /// BusVNoteLabel renders "[]" when it is null.
        /// </summary>
        private readonly IParameter<double> m_minV;
        /// <summary>
        /// Kept as a field as well as in m_paramDict because its ValueChanged drives BusVMeasured.
        /// </summary>
        private readonly IParameterVM m_busVoltage;

        // Fields
        private readonly IFieldVM m_hwPlatform;
        /// <summary>
        /// These power fields are private and feed only PowerType, which each of them re-raises
        /// through UpdatePowerType.
        /// </summary>
        private readonly IFieldVM m_pwrType;
        private readonly IFieldVM m_pwrTypeAccm;
        private readonly IFieldVM m_pwrLogicPwrPresent;
        /// <summary>
        /// The BusVoltageLow alert bit; when set, PowerType reports Logic Power Backup and
        /// suppresses the 24V suffix.
        /// </summary>
        private readonly IFieldVM m_lpb;

        // Node status
        private readonly Syraren.Applications.ClearView.Model.Nodes.AccessLevel.INodeAccessLevel m_nodeAccessLevel;
        /// <summary>
        /// Backs MotorEnabled, whose change notification comes from this field's ValueChanged.
        /// </summary>
        private readonly IFieldVM m_enableRequested;

        /// <summary>
        /// Parameterless constructor for view binding; binds to the network tree's active node and
        /// the shared factory singletons.
        /// </summary>
        public PowerTemperatureSettingsVM() : this(ClearView.Instance.NetworkTree.ActiveNode, Parameter.ParamVMFactory.Instance, FieldVMFactory.Instance)
        { }

        /// <summary>
        /// Throws ArgumentNullException for a null node, and a plain Exception for any platform
        /// other than EMBEDDED_CONTROL unless the software developer setting is on; both checks run
        /// before any handler is attached.
        /// </summary>
        public PowerTemperatureSettingsVM(INode node, IParamVMFactory paramViewModelFactory, IFieldVMFactory fieldViewModelFactory)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            // If this is a non-EC motor, show an error since this window is primarily for bus voltages
            // and such, which are not relevant or do not exist with non-EC motors.
            if (node.HardwarePlatform != cliMNOptionReg._hwPlatforms.EMBEDDED_CONTROL && !ClearView.Instance.Settings.SoftwareDeveloper())
                     throw new Exception("Window not supported for non-EC motors.");

            m_nodeAccessLevel = node.NodeAccessLevel;
            // Lets FormEnabled be re-evaluated whenever the node's access level changes; it is the
            // first handler detached in Dispose.
            node.NodeAccessLevel.AccessLevelChanged.AddHandler(UpdateFormEnabledState);

            m_paramDict = new Dictionary<ParameterKeys, IParameterVM>();

            (_, LowVoltageThreashold) = paramViewModelFactory.TryCreate(node, ParameterKeys.kParmKey_ECVBusLowThreshold,
                                                                                 Parameter.ParamNameFormatEnum.Long, captionOverride: LOW_VOLTAGE_THRESHOLD_LABEL);
            // Dictionary.Add throws on a repeated key, so each ParameterKeys value can be added
            // only once; Dispose walks this dictionary to release the parameter view models.
            m_paramDict.Add(ParameterKeys.kParmKey_ECVBusLowThreshold, LowVoltageThreashold);

            (_, BusCurrentTrip) = paramViewModelFactory.TryCreate(node, ParameterKeys.kParmKey_ECIBusTrip,
                                                                         Parameter.ParamNameFormatEnum.Long, captionOverride: BUS_CURRENT_TRIP_LABEL);
            m_paramDict.Add(ParameterKeys.kParmKey_ECIBusTrip, BusCurrentTrip);

            (_, ACLossDelay) = paramViewModelFactory.TryCreate(node, ParameterKeys.kParmKey_ECVBusLowDelay,
                                                                      Parameter.ParamNameFormatEnum.Long, captionOverride: AC_LOSS_DELAY_LABEL);
            m_paramDict.Add(ParameterKeys.kParmKey_ECVBusLowDelay, ACLossDelay);

            (_, ACWireErrorDelay) = paramViewModelFactory.TryCreate(node, ParameterKeys.kParmKey_ECPhaseLostDelay,
                                                                           Parameter.ParamNameFormatEnum.Long, captionOverride: AC_WIRE_ERROR_DELAY_LABEL);
            m_paramDict.Add(ParameterKeys.kParmKey_ECPhaseLostDelay, ACWireErrorDelay);

            (_, MaxTemp) = paramViewModelFactory.TryCreate(node, ParameterKeys.kParmKey_ECTripTemperature,
                                                                   Parameter.ParamNameFormatEnum.Long, captionOverride: MAX_TEMP_LABEL);
            m_paramDict.Add(ParameterKeys.kParmKey_ECTripTemperature, MaxTemp);

            (_, MeasuredTemp) = paramViewModelFactory.TryCreate(node, ParameterKeys.kParmKey_ECMeasuredTemperature,
                                                                       Parameter.ParamNameFormatEnum.Long, captionOverride: MEASURED_TEMP_LABEL);
            m_paramDict.Add(ParameterKeys.kParmKey_ECMeasuredTemperature, MeasuredTemp);

            (_, m_busVoltage) = paramViewModelFactory.TryCreate(node, ParameterKeys.kParmKey_ECMeasuredBusV, Parameter.ParamNameFormatEnum.Long);
            // Created without a caption override, so it keeps the factory's long-format name.
            m_paramDict.Add(ParameterKeys.kParmKey_ECMeasuredBusV, m_busVoltage);

            // Prefers the DC-only minimum; the general minimum is read only when the first lookup
            // fails.
            if (!node.TryGetParam(ParameterKeys.kParmKey_ECVBusDCOnlyMin, out m_minV))
                node.TryGetParam(ParameterKeys.kParmKey_ECVBusMin, out m_minV);

            // Mask fields come from the EStopMaskLow register and the alert fields below from
            // ECAlertReg, using the same bit names for the three shared conditions; BusOverVoltage
            // exists only as an alert.
            ACLossMask = fieldViewModelFactory.Create(node, ParameterKeys.kParmKey_EStopMaskLow, "ACPowerLost");
            ACWireErrorMask = fieldViewModelFactory.Create(node, ParameterKeys.kParmKey_EStopMaskLow, "ACPhaseLost");
            MinOpVMask = fieldViewModelFactory.Create(node, ParameterKeys.kParmKey_EStopMaskLow, "BusVoltageUnderOperatingV");
            ACLoss = fieldViewModelFactory.Create(node, ParameterKeys.kParmKey_ECAlertReg, "ACPowerLost");
            ACWireError = fieldViewModelFactory.Create(node, ParameterKeys.kParmKey_ECAlertReg, "ACPhaseLost");
            MinOpV = fieldViewModelFactory.Create(node, ParameterKeys.kParmKey_ECAlertReg, "BusVoltageUnderOperatingV");
            BusOverV = fieldViewModelFactory.Create(node, ParameterKeys.kParmKey_ECAlertReg, "BusOverVoltage");

            // Optional Green platform field
            if (node.HardwarePlatform == cliMNOptionReg._hwPlatforms.EMBEDDED_CONTROL_GREEN)
                ACSourceType = fieldViewModelFactory.Create(node, ParameterKeys.kParmKey_VelReg_ECEnables, "AC Source Type");

            // IsACGreen reads this live field value rather than node.HardwarePlatform, so it
            // follows the register as it updates.
            m_hwPlatform = fieldViewModelFactory.Create(node, ParameterKeys.kParmKey_ECHwPlatforms, "HwPlatform");
            m_pwrType = fieldViewModelFactory.Create(node, ParameterKeys.kParmKey_ECPwrCaps, "AcPhaseActive");
            m_pwrTypeAccm = fieldViewModelFactory.Create(node, ParameterKeys.kParmKey_ECPwrCaps, "AcPhaseActiveAccum");
            m_pwrLogicPwrPresent = fieldViewModelFactory.Create(node, ParameterKeys.kParmKey_ECPwrCaps, "LogicPwrSupply");
            m_lpb = fieldViewModelFactory.Create(node, ParameterKeys.kParmKey_ECAlertReg, "BusVoltageLow");
            m_enableRequested = fieldViewModelFactory.Create(node, ParameterKeys.kParmKey_ECStatusReg, "EnableReq");

            // Handle changes to the motor EnableReq field
            m_enableRequested.ValueChanged.AddHandler(MotorEnabled_ValueChanged);

            // Handle update of power type
            m_pwrType.ValueChanged.AddHandler(UpdatePowerType);
            // A change to any of the four power fields re-raises PowerType, since PowerType reads
            // all of them.
            m_pwrTypeAccm.ValueChanged.AddHandler(UpdatePowerType);
            m_pwrLogicPwrPresent.ValueChanged.AddHandler(UpdatePowerType);
            m_lpb.ValueChanged.AddHandler(UpdatePowerType);

            // Handle update of measured bus voltage
            m_busVoltage.ValueChanged.AddHandler(UpdateBusVMeasured);
        }

        // Whether to enable the form
        public bool FormEnabled => m_nodeAccessLevel.Current >= AccessLevel.Full;

        // UI Components
        public IParameterVM LowVoltageThreashold { get; }
        public IParameterVM BusCurrentTrip { get; }
        public IParameterVM ACLossDelay { get; }
        public IParameterVM ACWireErrorDelay { get; }
        public IParameterVM MaxTemp { get; }
        public IParameterVM MeasuredTemp { get; }
        public IFieldVM ACLoss { get; }
        public IFieldVM ACWireError { get; }
        public IFieldVM MinOpV { get; }
        public IFieldVM BusOverV { get; }
        public IFieldVM ACLossMask { get; }
        public IFieldVM ACWireErrorMask { get; }
        public IFieldVM MinOpVMask { get; }
        // Green platform only
        public IFieldVM ACSourceType { get; }

        /// <summary>
        /// Compares the live HwPlatform field value with the Green platform code; BusVMeasured
        /// depends on it, but BusVMeasured is re-raised only on bus voltage changes.
        /// </summary>
        public bool IsACGreen => m_hwPlatform.ValueUInt == (uint)cliMNOptionReg._hwPlatforms.EMBEDDED_CONTROL_GREEN;
        /// <summary>
        /// Example: a minimum of 10 renders "[10]"; a null parameter renders "[]".
        /// </summary>
        public string BusVNoteLabel => m_minV == null ? "[]" : $"[{m_minV.Value}]";
        /// <summary>
        /// Example with a bus voltage of 48: the Green platform gives "Measured DC Bus Voltage
        /// (VDC): 48" and other platforms give "Measured Bus Voltage (VDC): 48".
        /// </summary>
        public string BusVMeasured => IsACGreen ? String.Format(BUS_V_MEASURED_FORMAT, RES_PWR_DC + " ", m_busVoltage.Value) :
                                              String.Format(BUS_V_MEASURED_FORMAT, string.Empty, m_busVoltage.Value);

        /// <summary>
        /// Builds the power source line in priority order: Logic Power Backup, then DC when the
        /// accumulated AC phase value is 0, otherwise AC with the phase field's current state.
        /// Example: m_lpb false, accumulated value 0 and logic supply present gives "Power Source:
        /// DC + 24V Logic Power"; m_lpb true gives "Power Source: Logic Power Backup" with no
        /// suffix.
        /// </summary>
        public string PowerType
        {
            get
            {
                string powerType = RES_PWR_SRC;

                // Common Logic "Power"
                if (m_lpb.ValueBool)
                    powerType += RES_COMMON_LPB_CAPTION;
                else if (m_pwrTypeAccm.ValueUInt == 0)
                    powerType += RES_PWR_DC;
                // AC Field
                else
                    powerType += "AC" + " (" + m_pwrType.State + ")";

                // If 24VDC is present on CS terminals during AC power AND NOT using Logic Power Backup
                if (!m_lpb.ValueBool && m_pwrLogicPwrPresent.ValueBool)
                {
                    powerType += RES_24V_PRES;
                }
                return powerType;
            }
        }

        /// <summary>
        /// Shared by four fields' ValueChanged events; sender and arguments are ignored because
        /// PowerType recomputes from all of the fields.
        /// </summary>
        private void UpdatePowerType(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged(nameof(PowerType));
        }

        private void UpdateBusVMeasured(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged(nameof(BusVMeasured));
        }

        private void UpdateFormEnabledState(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged(nameof(FormEnabled));
        }

        private void MotorEnabled_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(MotorEnabled));
        }

        /// <summary>
        /// Reads the EnableReq bit of the status register; bound views learn of changes through
        /// MotorEnabled_ValueChanged.
        /// </summary>
        public bool MotorEnabled => m_enableRequested.ValueBool;

        /// <summary>
        /// The IsDisposed check makes a second call do nothing; handlers are detached before the
        /// view models that own those events are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
            {
                // Remove handlers
                m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(UpdateFormEnabledState);
                m_pwrType.ValueChanged.RemoveHandler(UpdatePowerType);
                m_pwrTypeAccm.ValueChanged.RemoveHandler(UpdatePowerType);
                m_pwrLogicPwrPresent.ValueChanged.RemoveHandler(UpdatePowerType);
                m_lpb.ValueChanged.RemoveHandler(UpdatePowerType);
                m_busVoltage.ValueChanged.RemoveHandler(UpdateBusVMeasured);

                // Releases every parameter view model created in the constructor, including
                // m_busVoltage and the six captioned properties, then empties the dictionary.
                foreach (var kvp in m_paramDict) 
                    kvp.Value.Dispose();
                m_paramDict.Clear();

                m_enableRequested.ValueChanged.RemoveHandler(MotorEnabled_ValueChanged);

                // UI Components
                m_busVoltage.Dispose();
                // Field view models are not kept in the dictionary, so each one is disposed
                // individually.
                m_hwPlatform.Dispose();
                m_pwrType.Dispose();
                m_pwrTypeAccm.Dispose();
                m_pwrLogicPwrPresent.Dispose();
                m_lpb.Dispose();
                m_enableRequested.Dispose();

                LowVoltageThreashold.Dispose();
                BusCurrentTrip.Dispose();
                ACLossDelay.Dispose();
                ACWireErrorDelay.Dispose();
                MaxTemp.Dispose();
                MeasuredTemp.Dispose();
                ACLoss.Dispose();
                ACWireError.Dispose();
                MinOpV.Dispose();
                BusOverV.Dispose();
                ACLossMask.Dispose();
                ACWireErrorMask.Dispose();
                MinOpVMask.Dispose();
                // Null-conditional because ACSourceType is only created on the Green platform.
                ACSourceType?.Dispose();
            }
            // Base disposal runs last, on both the disposing and the finalizer paths.
            base.Dispose(disposing);
        }
    }
}
