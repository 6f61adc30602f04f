/*
 * Configures one or two drive monitor channels and streams their sampled values to listeners.
 * Channel settings live in parameter objects. Changes to the variable, amplitude or filter are
 * written to a per-channel MonitorState, pushed to the device and read back, so the parameters
 * always show what the device accepted. Amplitude limits are recomputed from drive parameters
 * whenever those change, and a per-division mirror is kept at one eighth of full scale. While
 * acquiring, a reader task moves device samples into a bounded queue. A notifier task, running for
 * the object's whole life, raises DataPointReceived for each sample, and timed captures listen to
 * that event for a motion trigger.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DataAcquisition;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Scope
{
	/// <summary>
	/// Channel 0 is required, and the constructor throws without it. Channel 1 is optional; when it
	/// is present it also brings a trigger level and four-signal acquisition. Every index-based
	/// helper accepts only 0 or 1.
	/// </summary>
	public class SwScope : ISwScope, IDisposable
	{
		private const int DIVISIONS_PER_FULL_SCALE = 8;

		private const int DATAPOINT_BUFFER_SIZE = 1024;

		/// <summary>
		/// ISC monitor settings are limited to +/- 8192 rpm with a minimum amplitude of 4 rpm due to the variable velocity resolution scheme (VOUT)
		/// </summary>
		private const double ISC_MONITOR_MAX_VEL = 8192;

		private const double ISC_MONITOR_MIN_VEL = 4;

		/// <summary>
		/// CP monitor settings are limited to a maximum of  32768 counts.
		/// </summary>
		private const double CP_MONITOR_MAX_POSN = 32768;

		private const double DFLT_VEL_RPM = 4000.0;

		private const double DFLT_ACC_RPM_PER_SEC = 20000.0;

		private readonly NodeAddress m_nodeAddress;

		private readonly IDataAcquisition m_dataAcquisition;

		/// <summary>
		/// One state object per channel, holding variable, gain and filter time constant as
		/// exchanged with the device. Each object is also the lock that keeps reads and writes for
		/// its channel in order; entry 1 stays null when the second channel is absent.
		/// </summary>
		private readonly IMonitorState[] m_monState = new MonitorState[2];

		/// <summary>
		/// Controls the reader task only; StopDataAcquisition cancels and discards it, and
		/// StartDataAcquisition makes a fresh one.
		/// </summary>
		private CancellationTokenSource m_cancellationTokenSource;

		/// <summary>
		/// Controls the notifier task started in the constructor; it is cancelled only by Dispose.
		/// </summary>
		private readonly CancellationTokenSource m_notifyCancellationTokenSource;

		/// <summary>
		/// Completion source for the capture in progress; GetDataAcqPoints replaces it each time,
		/// so at most one capture is pending.
		/// </summary>
		private TaskCompletionSource<List<IDataAcqPoint>> m_dataAcqTaskCompletionSource;

		/// <summary>
		/// Hand-off queue between the reader task, which fills it from the device, and the notifier
		/// task, which empties it; it holds at most 1024 points.
		/// </summary>
		private readonly BlockingCollection<IDataAcqPoint> m_dataPoints = new BlockingCollection<IDataAcqPoint>(DATAPOINT_BUFFER_SIZE);

		private Task m_readDataPointsTask;

		private readonly WeakEvent<EventArgs> m_acquisitionModeChanged;

		private readonly IParameter<double> m_sampleRate;

		private readonly IParameter<double> m_speedLim;

		private readonly IParamField m_overSamplingFld;

		private readonly IParameter<int> m_encDens;

		private readonly IParameter<int> m_stepResActive;

		private readonly IParameter<double> m_busVMax;

		private readonly IParameter<double> m_iMax;

		private readonly IParameter<double> m_adcMax;

		private readonly IParameter<double> m_devID;

		private readonly IParamField m_firmwareType;

		private readonly IParamField m_hwPlatform;

		private readonly IFirmwareVersionParam m_firmwareVersion;

		private readonly ParamApplication<ushort>[] m_monVariable = new ParamApplication<ushort>[2];

		private readonly ParamApplication<double>[] m_monAmplitude = new ParamApplication<double>[2];

		private readonly ParamApplication<double>[] m_monFilter = new ParamApplication<double>[2];

		private bool m_techSupportMode;

		/// <summary>
		/// Channel 1 amplitude as of the last change, kept so the trigger level can be rescaled in
		/// proportion when the amplitude moves.
		/// </summary>
		private double? m_oldMonAmpl1Value = null;

		/// <summary>Resolution Independent Monitor Limits</summary>
		public ParamApplication<double>[] MonitorAmplPerDiv { get; } = new ParamApplication<double>[2];

		/// <summary>Unit types for scope variables</summary>
		public IDictionary<ScopeVariable, cliUnitTypes> ScopeVariableUnits { get; } = new Dictionary<ScopeVariable, cliUnitTypes>{
			{
				ScopeVariable.DirectionalTracking,
				cliUnitTypes.DX_TICK
			},
			{
				ScopeVariable.VelCmd,
				cliUnitTypes.VEL_RPM
			},
			{
				ScopeVariable.TrqMeasPeak,
				cliUnitTypes.CURRENT
			},
			{
				ScopeVariable.TrqCmdUtil,
				cliUnitTypes.CURRENT
			},
			{
				ScopeVariable.VelErrGated,
				cliUnitTypes.VEL_RPM
			},
			{
				ScopeVariable.VelErr,
				cliUnitTypes.VEL_RPM
			},
			{
				ScopeVariable.BusVolts,
				cliUnitTypes.VOLT
			},
			{
				ScopeVariable.MaxPhaseVolts,
				cliUnitTypes.CURRENT
			},
			{
				ScopeVariable.TrqCmd,
				cliUnitTypes.CURRENT
			},
			{
				ScopeVariable.PosnMeas,
				cliUnitTypes.DX_TICK
			},
			{
				ScopeVariable.AccCmd,
				cliUnitTypes.VEL_TICKS_S2
			},
			{
				ScopeVariable.JrkCmd,
				cliUnitTypes.UNIT_TIME_SQUARE
			},
			{
				ScopeVariable.TrqTrackingPeak,
				cliUnitTypes.CURRENT
			},
			{
				ScopeVariable.TrqErr,
				cliUnitTypes.CURRENT
			},
			{
				ScopeVariable.VelMeas,
				cliUnitTypes.VEL_RPM
			},
			{
				ScopeVariable.Integrator,
				cliUnitTypes.NO_UNIT
			},
			{
				ScopeVariable.DCurrentMeas,
				cliUnitTypes.CURRENT
			},
			{
				ScopeVariable.SineR,
				cliUnitTypes.CURRENT
			},
			{
				ScopeVariable.VoltsD,
				cliUnitTypes.CURRENT
			},
			{
				ScopeVariable.VoltsQ,
				cliUnitTypes.CURRENT
			},
			{
				ScopeVariable.CmdVel,
				cliUnitTypes.VEL_RPM
			},
			{
				ScopeVariable.TrqMeas,
				cliUnitTypes.CURRENT
			},
			{
				ScopeVariable.PreRASCmdVel,
				cliUnitTypes.VEL_RPM
			},
			{
				ScopeVariable.ECatTargetPosition,
				cliUnitTypes.DX_TICK
			}
		};

		/// <summary>
		/// Variables whose device gain differs from the displayed amplitude by a fixed factor.
		/// InitializeMonitor multiplies the device gain by this factor, and SetMonitorState divides
		/// by it before writing.
		/// </summary>
		private IDictionary<ScopeVariable, double> ScopeVariableRescaling { get; } = new Dictionary<ScopeVariable, double>
		{
			{ScopeVariable.ECatTargetPosition, 21474836.47}
		};

		/// <summary>
		/// True when at least one listener is attached, including a pending capture's own handler.
		/// </summary>
		public bool DataPointEventHasHandlers => this.DataPointReceived != null;

		public bool DataAcqRunning { get; private set; }

		/// <summary>
		/// Trigger threshold in channel 1 units; it exists only when channel 1 exists and stays
		/// null otherwise.
		/// </summary>
		public ParamApplication<double> TriggerLevel { get; }

		public event EventHandler DataPointReceived;

		public SwScope(NodeAddress nodeAddress, IParameterTable paramTable)
		{
			m_nodeAddress = nodeAddress;
			m_dataAcquisition = new DataAcquisition.DataAcquisition((ushort)m_nodeAddress.MultiAddress);
			// Each TryGet leaves its field null when the table lacks the entry. The limit
			// calculations then fall back to fixed defaults rather than failing.
			paramTable.TryGetParam(ParameterKeys.SampleRate, out m_sampleRate);
			paramTable.TryGetParam(ParameterKeys.SpeedLimit, out m_speedLim);
			paramTable.TryGetField(ParameterKeys.ConfigHardware, "Scope Sampling", out m_overSamplingFld);
			paramTable.TryGetParam(ParameterKeys.EncoderDensity, out m_encDens);
			paramTable.TryGetParam(ParameterKeys.StepResActive, out m_stepResActive);
			paramTable.TryGetParam(ParameterKeys.BusVoltageMax, out m_busVMax);
			paramTable.TryGetParam(ParameterKeys.IMax, out m_iMax);
			paramTable.TryGetParam(ParameterKeys.AdcMax, out m_adcMax);
			paramTable.TryGetParam(ParameterKeys.SerialNumber, out m_devID);
			paramTable.TryGetField(ParameterKeys.OptionRegister, "Product", out m_firmwareType);
			paramTable.TryGetField(ParameterKeys.OptionRegister, "HwPlatform", out m_hwPlatform);
			if (paramTable.TryGetParamBase(ParameterKeys.FirmwareVersion, out INodeParameterBase paramBase) && paramBase is IFirmwareVersionParam firmwareVersion)
			{
				m_firmwareVersion = firmwareVersion;
			}
			// Any change in these drive parameters can move the amplitude limits, so each one
			// triggers a recomputation for both channels.
			if (m_sampleRate != null)
			{
				m_sampleRate.ValueChanged.AddHandler(MonitorParam_ValueChanged);
			}
			if (m_speedLim != null)
			{
				m_speedLim.ValueChanged.AddHandler(MonitorParam_ValueChanged);
			}
			if (m_encDens != null)
			{
				m_encDens.ValueChanged.AddHandler(MonitorParam_ValueChanged);
			}
			if (m_stepResActive != null)
			{
				m_stepResActive.ValueChanged.AddHandler(MonitorParam_ValueChanged);
			}
			if (m_busVMax != null)
			{
				m_busVMax.ValueChanged.AddHandler(MonitorParam_ValueChanged);
			}
			if (m_iMax != null)
			{
				m_iMax.ValueChanged.AddHandler(MonitorParam_ValueChanged);
			}
			if (m_adcMax != null)
			{
				m_adcMax.ValueChanged.AddHandler(MonitorParam_ValueChanged);
			}
			if (m_devID != null)
			{
				m_devID.ValueChanged.AddHandler(MonitorParam_ValueChanged);
			}
			if (m_firmwareType != null)
			{
				m_firmwareType.ValueChanged.AddHandler(MonitorParam_ValueChanged);
			}
			if (m_hwPlatform != null)
			{
				m_hwPlatform.ValueChanged.AddHandler(MonitorParam_ValueChanged);
			}
			IParameterBase monAmplitude0Base;
			IParameterBase monFilter0Base;
			IParameterBase monVariable0Base;
			// All three channel 0 parameters must exist with the expected types; if any is missing
			// or of another type, construction fails with ArgumentNullException.
			if (!paramTable.TryGetParamBase(ParameterKeys.MonitorAmplitude, out monAmplitude0Base) || !(monAmplitude0Base is ParamApplication<double> monAmplitude0) || !paramTable.TryGetParamBase(ParameterKeys.MonitorFiltered, out monFilter0Base) || !(monFilter0Base is ParamApplication<double> monFilter0) || !paramTable.TryGetParamBase(ParameterKeys.MonitorVariable, out monVariable0Base) || !(monVariable0Base is ParamApplication<ushort> monVariable0))
			{
				throw new ArgumentNullException("paramTable", "No available monitor channels");
			}
			m_monState[0] = new MonitorState();
			m_monAmplitude[0] = monAmplitude0;
			m_monFilter[0] = monFilter0;
			m_monVariable[0] = monVariable0;
			m_monAmplitude[0].MinValueChanged.AddHandler(MonitorAmplitude0_MinChanged);
			m_monAmplitude[0].MaxValueChanged.AddHandler(MonitorAmplitude0_MaxChanged);
			// Per-division mirror of the amplitude under the same key; UseMinMax makes it honour
			// the limits copied from the amplitude through the MinChanged and MaxChanged handlers
			// above.
			MonitorAmplPerDiv[0] = new ParamApplication<double>(ParameterKeys.MonitorAmplitude, monAmplitude0.Size, monAmplitude0.CliUnitTypes, ParamGroups.MiscellaneousInfo, null, writeAccess: true)
			{
				UseMinMax = true
			};
			// Loads the device state before the ValueChanged handlers are attached, so the first
			// load is not written straight back to the device.
			InitializeMonitor(0);
			MonitorAmplPerDiv[0]?.ValueChanged.AddHandler(AmplPerDiv0_Changed);
			m_monVariable[0]?.ValueChanged.AddHandler(Monitor0Variable_Changed);
			m_monAmplitude[0]?.ValueChanged.AddHandler(Monitor0Amplitude_Changed);
			m_monFilter[0]?.ValueChanged.AddHandler(Monitor0Filter_Changed);
			IParameterBase monAmplitude1Base;
			IParameterBase monFilter1Base;
			IParameterBase monVariable1Base;
			if (paramTable.TryGetParamBase(ParameterKeys.MonitorAmplitude1, out monAmplitude1Base) && monAmplitude1Base is ParamApplication<double> monAmplitude1 && paramTable.TryGetParamBase(ParameterKeys.MonitorFiltered1, out monFilter1Base) && monFilter1Base is ParamApplication<double> monFilter1 && paramTable.TryGetParamBase(ParameterKeys.MonitorVariable1, out monVariable1Base) && monVariable1Base is ParamApplication<ushort> monVariable1)
			{
				m_monState[1] = new MonitorState();
				m_monAmplitude[1] = monAmplitude1;
				m_monFilter[1] = monFilter1;
				m_monVariable[1] = monVariable1;
				m_monAmplitude[1].MinValueChanged.AddHandler(MonitorAmplitude1_MinChanged);
				m_monAmplitude[1].MaxValueChanged.AddHandler(MonitorAmplitude1_MaxChanged);
				MonitorAmplPerDiv[1] = new ParamApplication<double>(ParameterKeys.MonitorAmplitude1, monAmplitude1.Size, monAmplitude1.CliUnitTypes, ParamGroups.MiscellaneousInfo, null, writeAccess: true)
				{
					UseMinMax = true
				};
				InitializeMonitor(1);
				// The trigger level uses channel 1 units; UpdateMonVarUnits keeps it in step when
				// the channel 1 variable changes.
				TriggerLevel = new ParamApplication<double>(ParameterKeys.MonitorAmplitude1, monAmplitude0.Size, monAmplitude1.CliUnitTypes, ParamGroups.MiscellaneousInfo, null, writeAccess: true)
				{
					UseMinMax = false
				};
				MonitorAmplPerDiv[1]?.ValueChanged.AddHandler(AmplPerDiv1_Changed);
				// Seeds the stored amplitude so the first channel 1 amplitude change can compute a
				// trigger scale factor.
				m_oldMonAmpl1Value = monAmplitude1.Value;
				m_monVariable[1]?.ValueChanged.AddHandler(Monitor1Variable_Changed);
				m_monAmplitude[1]?.ValueChanged.AddHandler(Monitor1Amplitude_Changed);
				m_monFilter[1]?.ValueChanged.AddHandler(Monitor1Filter_Changed);
				// Four-signal mode is chosen only when a second channel exists; otherwise the
				// device runs in two-signal mode.
				m_dataAcquisition.AcquisitionMode = AcqMode.DualChannel;
			}
			else
			{
				m_dataAcquisition.AcquisitionMode = AcqMode.SingleChannel;
			}
			m_acquisitionModeChanged = new WeakEvent<EventArgs>();
			m_notifyCancellationTokenSource = new CancellationTokenSource();
			CancellationToken notifyToken = m_notifyCancellationTokenSource.Token;
			// The notifier loop runs from construction until Dispose, whether or not acquisition
			// is running; it simply waits on the empty queue.
			Task.Run(delegate
			{
				DataPointNotifier(notifyToken);
			}, notifyToken);
		}

		private void MonitorParam_ValueChanged(object sender, EventArgs e)
		{
			// Channel 1 is recomputed too; UpdateMonAmplMinMax does nothing when its parameters
			// are absent.
			UpdateMonAmplMinMax(0);
			UpdateMonAmplMinMax(1);
		}

		private void AmplPerDiv0_Changed(object sender, EventArgs args)
		{
			UpdateAmplitudeForAmplPerDiv(0);
		}

		private void AmplPerDiv1_Changed(object sender, EventArgs args)
		{
			UpdateAmplitudeForAmplPerDiv(1);
		}

		/// <summary>
		/// Converts a per-division edit into a full-scale amplitude request: 50 per division
		/// becomes 400. Updates made while the mirror is initializing are ignored, so values pushed
		/// from SetMonitorState do not loop back.
		/// </summary>
		private void UpdateAmplitudeForAmplPerDiv(ushort index)
		{
			ParamApplication<double> param = MonitorAmplPerDiv[index];
			if (param?.Initializing == false)
			{
				m_monAmplitude[index]?.ValueSetRequest(param.Value * DIVISIONS_PER_FULL_SCALE);
			}
		}

		private void MonitorAmplitude0_MinChanged(object sender, EventArgs args)
		{
			UpdateMonAmplPerDivMin(0);
		}

		private void MonitorAmplitude1_MinChanged(object sender, EventArgs args)
		{
			UpdateMonAmplPerDivMin(1);
		}

		/// <summary>
		/// Keeps the per-division lower limit at one eighth of the amplitude minimum; a minimum of
		/// 0.8 gives 0.1 per division.
		/// </summary>
		private void UpdateMonAmplPerDivMin(ushort index)
		{
			ParamApplication<double> monAmplPerDiv = MonitorAmplPerDiv[index];
			double? monAmplMin = m_monAmplitude[index]?.MinValue;
			if (monAmplMin.HasValue && monAmplPerDiv != null)
			{
				monAmplPerDiv.MinValue = monAmplMin.Value / DIVISIONS_PER_FULL_SCALE;
			}
		}

		private void MonitorAmplitude0_MaxChanged(object sender, EventArgs args)
		{
			UpdateMonAmplPerDivMax(0);
		}

		private void MonitorAmplitude1_MaxChanged(object sender, EventArgs args)
		{
			UpdateMonAmplPerDivMax(1);
		}

		/// <summary>
		/// Keeps the per-division upper limit at one eighth of the amplitude maximum, matching the
		/// lower limit rule.
		/// </summary>
		private void UpdateMonAmplPerDivMax(ushort index)
		{
			ParamApplication<double> monAmplPerDiv = MonitorAmplPerDiv[index];
			double? monAmplMax = m_monAmplitude[index]?.MaxValue;
			if (monAmplMax.HasValue && monAmplPerDiv != null)
			{
				monAmplPerDiv.MaxValue = monAmplMax.Value / DIVISIONS_PER_FULL_SCALE;
			}
		}

		/// <summary>
		/// Reads the device's current channel state into the shared state object and spreads it to
		/// the parameters with ValueInitialize. The change handlers here skip persisting and device
		/// writes for initializing values, except that the channel 1 amplitude handler still
		/// rescales the trigger level. Limits and units are refreshed afterwards from the variable
		/// just read.
		/// </summary>
		private void InitializeMonitor(ushort index)
		{
			if (index >= 2)
			{
				return;
			}
			lock (m_monState[index])
			{
				m_dataAcquisition.GetMonitorState(index, m_monState[index]);
				// Undoes the division SetMonitorState applies, so the amplitude shown matches what
				// was entered.
				if (ScopeVariableRescaling.TryGetValue((ScopeVariable)m_monState[index].MonitorVariable, out var rescaling))
				{
					m_monState[index].Gain *= rescaling;
				}
				m_monAmplitude[index]?.ValueInitialize(m_monState[index].Gain);
				MonitorAmplPerDiv[index]?.ValueInitialize(m_monState[index].Gain / DIVISIONS_PER_FULL_SCALE);
				m_monFilter[index]?.ValueInitialize(m_monState[index].FilterTC);
				m_monVariable[index]?.ValueInitialize(m_monState[index].MonitorVariable);
			}
			UpdateMonAmplMinMax(index);
			UpdateMonVarUnits(index);
		}

		/// <summary>
		/// Sets amplitude, per-division and, for channel 1, trigger units from the
		/// ScopeVariableUnits table. A variable absent from the table gets UNIT_NONE rather than
		/// keeping the previous variable's units.
		/// </summary>
		private void UpdateMonVarUnits(ushort index)
		{
			if (index >= 2)
			{
				return;
			}
			ParamApplication<ushort> monVariable = m_monVariable[index];
			ParamApplication<double> monAmplitude = m_monAmplitude[index];
			ParamApplication<double> monAmplPerDiv = MonitorAmplPerDiv[index];
			if (monVariable != null && monAmplitude != null && monAmplPerDiv != null)
			{
				ScopeVariable variable = (ScopeVariable)monVariable.Value;
				if (ScopeVariableUnits.TryGetValue(variable, out var unitType))
				{
					monAmplitude.CliUnitTypes = unitType;
					monAmplPerDiv.CliUnitTypes = unitType;
					if (index == 1 && TriggerLevel != null)
					{
						TriggerLevel.CliUnitTypes = unitType;
					}
				}
				else
				{
					monAmplitude.CliUnitTypes = cliUnitTypes.NO_UNIT;
					monAmplPerDiv.CliUnitTypes = cliUnitTypes.NO_UNIT;
					if (index == 1 && TriggerLevel != null)
					{
						TriggerLevel.CliUnitTypes = cliUnitTypes.NO_UNIT;
					}
				}
			}
		}

		/// <summary>
		/// Restores the amplitude and filter last used with the channel's current variable. When
		/// none is saved, it records default amplitude and zero filter, which makes the saved list
		/// grow by one entry per new variable. It does nothing unless ChannelVarSpecificSettings
		/// has an entry for this channel, in which case the parameters keep their previous values.
		/// </summary>
		private void LoadMonitorAmplAndFiltSettings(ushort index)
		{
			if (index >= 2 || ChannelVarSpecificSettings == null || !ChannelVarSpecificSettings.ContainsKey(index))
			{
				return;
			}
			IList<ScopeVariableSettings> savedSettingsList = ChannelVarSpecificSettings[index];
			ParamApplication<ushort> monitorVariableParam = m_monVariable[index];
			ParamApplication<double> monitorAmplitudeParam = m_monAmplitude[index];
			ParamApplication<double> monitorFilterParam = m_monFilter[index];
			if (monitorVariableParam != null && monitorAmplitudeParam != null)
			{
				var defaultAmplValues = GetDefaultMonAmplValues((ScopeVariable)monitorVariableParam.Value);
				double defaultAmpl = defaultAmplValues.@default;
				double minAmpl = defaultAmplValues.min;
				double maxAmpl = defaultAmplValues.max;
				// Limits are applied before the saved amplitude is set so that value is judged
				// against the new variable's range.
				monitorAmplitudeParam.MinValue = minAmpl;
				monitorAmplitudeParam.MaxValue = maxAmpl;
				monitorAmplitudeParam.UseMinMax = true;
				ScopeVariableSettings variableSettings;
				if (savedSettingsList.Any((ScopeVariableSettings x) => x.Variable == monitorVariableParam.Value))
				{
					variableSettings = savedSettingsList.First((ScopeVariableSettings x) => x.Variable == monitorVariableParam.Value);
				}
				else
				{
					variableSettings = new ScopeVariableSettings
					{
						Variable = monitorVariableParam.Value,
						Amplitude = defaultAmpl,
						Filter = 0.0
					};
					savedSettingsList.Add(variableSettings);
				}
				monitorAmplitudeParam.ValueInitialize(variableSettings.Amplitude);
				monitorFilterParam?.ValueInitialize(variableSettings.Filter);
			}
		}

		/// <summary>
		/// Returns amplitude limits and a default for a variable, using drive parameters only when
		/// every one of them is present. Otherwise, or for variables without a case, the fallback
		/// of 200, 0.008 and a quarter of double.MaxValue is used. The maximum is multiplied by
		/// four on return; the fallback quarter keeps that product at double.MaxValue.
		/// </summary>
		private (double min, double max, double @default) GetDefaultMonAmplValues(ScopeVariable variable)
		{
			double defaultAmpl = 200.0;
			double minAmpl = 0.008;
			double maxAmpl = double.MaxValue / 4.0;
			if (m_sampleRate != null && m_encDens != null && m_stepResActive != null && m_busVMax != null && m_iMax != null && m_adcMax != null && m_devID != null && m_firmwareType != null && m_hwPlatform != null && m_speedLim != null && m_firmwareVersion != null)
			{
				double stepRes = m_stepResActive.Value;
				// Converts the sample-rate value into a sample period in microseconds: a value of
				// 16000 gives 62.5.
				double sampleTimeUs = 1000000.0 / m_sampleRate.Value;
				switch (variable)
				{
				case ScopeVariable.Internal1:
				case ScopeVariable.VelMeas:
				case ScopeVariable.VelCmd:
				case ScopeVariable.VelErr:
				case ScopeVariable.VelErrServo:
					// With a step resolution of 6400 the default is 4000 * 6400 / 60000, about
					// 426.7. The minimum scales inversely with the sample period: at 62.5 µs it is
					// 4 * 1000 / 62.5 = 64 when the firmware type field is 0, and 16 otherwise.
					defaultAmpl = DFLT_VEL_RPM * stepRes / 60000.0;
					maxAmpl = m_speedLim.Value / 1000.0;
					minAmpl = 4.0 * ((m_firmwareType.Value == 0) ? 1000 : 250) / sampleTimeUs;
					break;
				case ScopeVariable.VelErrGated:
					defaultAmpl = DFLT_VEL_RPM * stepRes / 60000.0;
					maxAmpl = m_speedLim.Value / 1000.0;
					minAmpl = 0.001;
					break;
				case ScopeVariable.PreRASCmdVel:
					defaultAmpl = DFLT_VEL_RPM * stepRes / 60000.0;
					maxAmpl = 2048000.0 / sampleTimeUs;
					minAmpl = 4.0 * sampleTimeUs * 0.004;
					break;
				case ScopeVariable.PosnErr:
				case ScopeVariable.CouplingErr:
				case ScopeVariable.DirMtrTracking:
				case ScopeVariable.DirLdTracking:
					defaultAmpl = m_stepResActive.Value * 0.1;
					// Encoder density is an integer, so the tech-support-off minimum truncates: a
					// density of 4050 gives 40. With step resolution 6400 and density 4000, the
					// maximum is 32768 * 6400 / 4000 = 52428.8, or 209715.2 after the final
					// multiply by four.
					maxAmpl = CP_MONITOR_MAX_POSN * stepRes / m_encDens.Value;
					minAmpl = (TechSupportMode ? 8 : (m_encDens.Value / 100));
					break;
				case ScopeVariable.DirectionalTracking:
					defaultAmpl = m_stepResActive.Value * 0.1;
					// The maximum uses a 2^23 span instead of CP_MONITOR_MAX_POSN when the device
					// ID shifted right by 8 equals 16, or equals 15 with a complete firmware
					// version of at least 9475.
					maxAmpl = (((uint)m_devID.Value >> 8 == 16) || ((uint)m_devID.Value >> 8 == 15 && m_firmwareVersion.Complete >= 9475)) ? (Math.Pow(2.0, 23.0) * stepRes / m_encDens.Value) : (CP_MONITOR_MAX_POSN * stepRes / m_encDens.Value);
					minAmpl = (TechSupportMode ? 8 : (m_encDens.Value / 100));
					break;
				// Only default and maximum are set here, so the minimum stays at the 0.008
				// fallback.
				case ScopeVariable.SineR:
				case ScopeVariable.CosR:
					defaultAmpl = 100.0;
					maxAmpl = 200.0;
					break;
				case ScopeVariable.TrqMeas:
				case ScopeVariable.DCurrentMeas:
				{
					double trqFullScale = 100.0;
					// The 0.001 guard avoids dividing by a zero or near-zero current limit. For
					// example, an ADC value of 10 and a current limit of 20 give 400 * 10 / 20 =
					// 200, so the maximum becomes 1600 and 6400 after the final multiply.
					if (m_iMax.Value > 0.001)
					{
						trqFullScale = 400.0 * m_adcMax.Value / m_iMax.Value;
					}
					defaultAmpl = 200.0;
					maxAmpl = trqFullScale * 8.0;
					minAmpl = 0.8;
					break;
				}
				case ScopeVariable.TrqCmd:
				case ScopeVariable.Calibrate:
				case ScopeVariable.AnalogIn:
				case ScopeVariable.TrqCmdUtil:
					defaultAmpl = 200.0;
					maxAmpl = 100.0 * 8.0;
					minAmpl = 0.8;
					break;
				case ScopeVariable.PosnMeas:
					defaultAmpl = 100000.0;
					maxAmpl = Math.Pow(2.0, 23.0);
					minAmpl = 8.0;
					break;
				case ScopeVariable.JrkCmd:
					defaultAmpl = 10000.0;
					// Simplifies to 8192e12 divided by the cube of the sample period in
					// microseconds, so the limit falls steeply as the period grows.
					maxAmpl = ISC_MONITOR_MAX_VEL * Math.Pow(1000000.0, 3.0) / (Math.Pow(sampleTimeUs, 3.0) * 1000000.0);
					minAmpl = 0.08;
					break;
				case ScopeVariable.AccCmd:
					defaultAmpl = 0.02 * stepRes / 60.0;
					maxAmpl = stepRes * 333333.3333333333 / 1000000.0;
					minAmpl = 0.08;
					break;
				case ScopeVariable.Integrator:
					defaultAmpl = 200000.0;
					maxAmpl = Math.Pow(2.0, 31.0);
					minAmpl = 8.0;
					break;
				case ScopeVariable.CmdVel:
				case ScopeVariable.SgnCmdStep:
					defaultAmpl = 200.0;
					maxAmpl = 100.0;
					minAmpl = 0.08;
					break;
				case ScopeVariable.BusVolts:
					defaultAmpl = ((m_hwPlatform.Value == 1) ? 900 : 200);
					maxAmpl = m_busVMax.Value;
					minAmpl = 8.0;
					break;
				case ScopeVariable.MaxPhaseVolts:
					defaultAmpl = 200.0;
					maxAmpl = 100.0;
					minAmpl = 8.0;
					break;
				case ScopeVariable.TrqErr:
				case ScopeVariable.TrqTrackingPeak:
					defaultAmpl = 80.0;
					maxAmpl = 100.0;
					minAmpl = 8.0;
					break;
				}
			}
			// The multiply by four applies to every maximum, including the fixed ones:
			// MaxPhaseVolts returns 400.
			return (min: minAmpl, max: maxAmpl * 4.0, @default: defaultAmpl);
		}

		private void Monitor0Variable_Changed(object sender, EventArgs args)
		{
			// Skips changes made while the parameter is initializing; a sender of any other type
			// is still handled.
			if (!(sender is ParamApplication<ushort> { Initializing: true }))
			{
				MonVarChanged(0);
			}
		}

		private void Monitor1Variable_Changed(object sender, EventArgs args)
		{
			if (!(sender is ParamApplication<ushort> { Initializing: true }))
			{
				MonVarChanged(1);
			}
		}

		/// <summary>
		/// Order matters: units are set first, the saved amplitude and filter for the new variable
		/// are loaded next, and only then is the combined state written to the device and read
		/// back.
		/// </summary>
		private void MonVarChanged(ushort index)
		{
			UpdateMonVarUnits(index);
			LoadMonitorAmplAndFiltSettings(index);
			SetMonitorState(index);
		}

		private void Monitor0Amplitude_Changed(object sender, EventArgs args)
		{
			UpdateAmplitudeSettings(0);
		}

		/// <summary>
		/// Keeps the trigger at the same fraction of full scale. With an old amplitude of 1000, a
		/// trigger of 250 and a new amplitude of 2000, the ratio 0.25 gives a new trigger of 500.
		/// The stored amplitude is updated on every call, so the next change starts from the latest
		/// value.
		/// </summary>
		private void Monitor1Amplitude_Changed(object sender, EventArgs args)
		{
			double? currTrigLevel = TriggerLevel?.Value;
			double? oldMonAmpl1Value = m_oldMonAmpl1Value;
			double? trigLevelScaler = ((currTrigLevel.HasValue && oldMonAmpl1Value.HasValue) ? new double?(currTrigLevel.GetValueOrDefault() / oldMonAmpl1Value.GetValueOrDefault()) : ((double?)null));
			double? newMonAmpl1Value = m_monAmplitude[1]?.Value;
			double? newTrigLevel;
			if (!(trigLevelScaler.HasValue && newMonAmpl1Value.HasValue) || !(TriggerLevel is ParamApplication<double> param))
			{
				newTrigLevel = default(double?);
			}
			else
			{
				newTrigLevel = ((newMonAmpl1Value.HasValue && trigLevelScaler.HasValue) ? new double?(newMonAmpl1Value.GetValueOrDefault() * trigLevelScaler.GetValueOrDefault()) : ((double?)null));
				param.ValueSetRequest(newTrigLevel.Value);
			}
			m_oldMonAmpl1Value = newMonAmpl1Value;
			UpdateAmplitudeSettings(1);
		}

		/// <summary>
		/// Ignores initializing updates so loads from the device or from saved settings are neither
		/// stored nor written back.
		/// </summary>
		private void UpdateAmplitudeSettings(ushort index)
		{
			if (m_monAmplitude[index]?.Initializing == false)
			{
				UpdatePersistedAmplitudeSetting(index);
				SetMonitorState(index);
			}
		}

		private void Monitor0Filter_Changed(object sender, EventArgs args)
		{
			UpdateFilterSettings(0);
		}

		private void Monitor1Filter_Changed(object sender, EventArgs args)
		{
			UpdateFilterSettings(1);
		}

		private void UpdateFilterSettings(ushort index)
		{
			if (m_monFilter[index]?.Initializing == false)
			{
				UpdatePersistedFilterSetting(index);
				SetMonitorState(index);
			}
		}

		/// <summary>
		/// Stores the current amplitude under the current variable in the channel's saved list,
		/// adding an entry when the variable has none. It does nothing without a settings entry for
		/// the channel.
		/// </summary>
		private void UpdatePersistedAmplitudeSetting(ushort index)
		{
			if (index >= 2 || ChannelVarSpecificSettings == null || !ChannelVarSpecificSettings.ContainsKey(index))
			{
				return;
			}
			ParamApplication<ushort> monitorVariableParam = m_monVariable[index];
			ParamApplication<double> monitorAmplitudeParam = m_monAmplitude[index];
			IList<ScopeVariableSettings> savedSettingsList = ChannelVarSpecificSettings[index];
			if (monitorVariableParam != null && monitorAmplitudeParam != null)
			{
				if (savedSettingsList.Any((ScopeVariableSettings x) => x.Variable == monitorVariableParam.Value))
				{
					savedSettingsList.First((ScopeVariableSettings x) => x.Variable == monitorVariableParam.Value).Amplitude = monitorAmplitudeParam.Value;
				}
				else
				{
					ScopeVariableSettings variableSettings = new ScopeVariableSettings
					{
						Variable = monitorVariableParam.Value,
						Amplitude = monitorAmplitudeParam.Value
					};
					savedSettingsList.Add(variableSettings);
				}
			}
		}

		/// <summary>
		/// Same rule as for amplitude, applied to the filter time constant.
		/// </summary>
		private void UpdatePersistedFilterSetting(ushort index)
		{
			if (index >= 2 || ChannelVarSpecificSettings == null || !ChannelVarSpecificSettings.ContainsKey(index))
			{
				return;
			}
			ParamApplication<ushort> monitorVariableParam = m_monVariable[index];
			ParamApplication<double> monitorFilterParam = m_monFilter[index];
			IList<ScopeVariableSettings> savedSettingsList = ChannelVarSpecificSettings[index];
			if (monitorVariableParam != null && monitorFilterParam != null)
			{
				if (savedSettingsList.Any((ScopeVariableSettings x) => x.Variable == monitorVariableParam.Value))
				{
					savedSettingsList.First((ScopeVariableSettings x) => x.Variable == monitorVariableParam.Value).Filter = monitorFilterParam.Value;
				}
				else
				{
					ScopeVariableSettings variableSettings = new ScopeVariableSettings
					{
						Variable = monitorVariableParam.Value,
						Filter = monitorFilterParam.Value
					};
					savedSettingsList.Add(variableSettings);
				}
			}
		}

		/// <summary>
		/// Writes the parameter values into the shared state and pushes it to the device. It then
		/// re-reads the device through InitializeMonitor, so parameters end up showing the device's
		/// values even when the write throws. The lock is re-entered by InitializeMonitor on the
		/// same thread. A null parameter skips the state update but still pushes and reloads the
		/// existing state.
		/// </summary>
		private void SetMonitorState(ushort index)
		{
			if (index >= 2)
			{
				return;
			}
			lock (m_monState[index])
			{
				ParamApplication<ushort> monitorVariableParam = m_monVariable[index];
				ParamApplication<double> monitorAmplitudeParam = m_monAmplitude[index];
				ParamApplication<double> monitorFilterParam = m_monFilter[index];
				if (monitorFilterParam != null && monitorVariableParam != null && monitorAmplitudeParam != null)
				{
					double newGain = monitorAmplitudeParam.Value;
					if (ScopeVariableRescaling.TryGetValue((ScopeVariable)monitorVariableParam.Value, out var rescaling))
					{
						newGain /= rescaling;
					}
					// The per-division mirror is set with ValueInitialize, so its change handler
					// does not issue a second amplitude request.
					MonitorAmplPerDiv[index]?.ValueInitialize(monitorAmplitudeParam.Value / DIVISIONS_PER_FULL_SCALE);
					m_monState[index].FilterTC = monitorFilterParam.Value;
					m_monState[index].Gain = newGain;
					m_monState[index].MonitorVariable = monitorVariableParam.Value;
				}
				try
				{
					m_dataAcquisition.SetMonitorState(index, m_monState[index]);
				}
				catch
				{
				}
				InitializeMonitor(index);
			}
		}

		/// <summary>
		/// The device is started before the reader task. A reader still running from an earlier
		/// start is reused rather than duplicated. Failures are logged and rethrown to the caller.
		/// </summary>
		public void StartDataAcquisition()
		{
			try
			{
				m_dataAcquisition.StartDataAcquisition();
				DataAcqRunning = true;
				if (m_readDataPointsTask == null || m_readDataPointsTask.IsCompleted)
				{
					m_cancellationTokenSource = new CancellationTokenSource();
					CancellationToken token = m_cancellationTokenSource.Token;
					m_readDataPointsTask = Task.Run(delegate
					{
						ReadDataPoints(token);
					}, token);
				}
			}
			catch (Exception e)
			{
				TekLogger.LogError(e, "StartDataAcquisition", "C:\\GIT\\Customer Applications\\ClearView3\\clearview-3.0\\Model\\Nodes\\Scope\\SwScope.cs", 674);
				throw;
			}
		}

		/// <summary>
		/// Sets variable, filter and amplitude together for programmatic use, then pushes them
		/// once. Only the filter is stored in the saved settings here; limits are refreshed by the
		/// reload inside SetMonitorState. An index of 2 or more throws IndexOutOfRangeException at
		/// the first array access.
		/// </summary>
		public void ChangeMonState(ushort index, ScopeVariable newVar, double fullScale, double filterTC = 0.0)
		{
			m_monVariable[index]?.ValueInitialize((ushort)newVar);
			m_monFilter[index]?.ValueInitialize(filterTC);
			UpdateMonVarUnits(index);
			UpdatePersistedFilterSetting(index);
			m_monAmplitude[index]?.ValueInitialize(fullScale);
			SetMonitorState(index);
		}

		/// <summary>
		/// Returns the live state object, so later reloads show through to the caller; it is null
		/// for indexes of 2 or more and for an absent channel 1.
		/// </summary>
		public IMonitorState GetMonitorState(ushort index)
		{
			if (index >= 2)
			{
				return null;
			}
			return m_monState[index];
		}

		/// <summary>
		/// Collects a fixed number of points after a motion trigger. The count is the capture time
		/// divided by the sample time, truncated: 100 ms at 0.25 ms gives 400. With waitForMotion
		/// set, an idle sample must arm the trigger first; the first moving, accelerating,
		/// decelerating or settling sample after that fires it, and it is not itself kept. Samples
		/// seen in motion before arming are ignored. The handler runs on the notifier task's
		/// thread, and the task it returns ends with the points, an exception, or cancellation.
		/// </summary>
		private Task<List<IDataAcqPoint>> GetDataAcqPoints(double captureTimeMs, IProgress<bool> readyToTrigger, bool waitForMotion = true)
		{
			// Cancels any pending capture so the completion source field can be replaced.
			CancelDataAcqTask();
			m_dataAcqTaskCompletionSource = new TaskCompletionSource<List<IDataAcqPoint>>();
			TaskCompletionSource<List<IDataAcqPoint>> completionSource = m_dataAcqTaskCompletionSource;
			// A capture shorter than one sample gives a target of 0; the first point collected
			// then meets the target, so the result holds one point.
			int targetSamples = (int)(captureTimeMs / SampleTimeMs);
			List<IDataAcqPoint> points = new List<IDataAcqPoint>(targetSamples);
			bool triggerArmed = false;
			bool triggerDetected = false;
			readyToTrigger.Report(triggerArmed);
			if (!DataAcqRunning)
			{
				StartDataAcquisition();
			}
			if (!waitForMotion)
			{
				triggerDetected = true;
			}
			EventHandler handler = null;
			handler = delegate(object sender, EventArgs args)
			{
				try
				{
					if (completionSource.Task.IsCompleted)
					{
						DataPointReceived -= handler;
					}
					else
					{
						if (!(sender is IDataAcqPoint newPoint))
						{
							return;
						}
						if (!triggerDetected)
						{
							MoveStates moveState = newPoint.MoveState;
							switch (moveState)
							{
							case MoveStates.DACQ_MSTATE_OUT_RANGE:
							case MoveStates.DACQ_MSTATE_POS_OUT:
							case MoveStates.DACQ_MSTATE_NEG_OUT:
							case MoveStates.DACQ_MSTATE_SETTLING:
								if (triggerArmed)
								{
									triggerDetected = triggerArmed;
									triggerArmed = false;
									readyToTrigger.Report(triggerArmed);
								}
								return;
							default:
								// Every idle sample reports armed again, so the progress callback
								// is called once per idle sample.
								triggerArmed = true;
								readyToTrigger.Report(triggerArmed);
								break;
							}
						}
						else
						{
							points.Add(newPoint);
							if (points.Count >= targetSamples)
							{
								// Unsubscribing before stopping keeps later queued points out of
								// the finished list.
								DataPointReceived -= handler;
								StopDataAcquisition();
								completionSource.TrySetResult(points);
							}
						}
					}
				}
				catch (Exception e)
				{
					// Any error in the handler faults the capture task and stops acquisition, so
					// the caller sees the exception when awaiting.
					TekLogger.LogWarn(e, "GetDataAcqPoints", "C:\\GIT\\Customer Applications\\ClearView3\\clearview-3.0\\Model\\Nodes\\Scope\\SwScope.cs", 754);
					completionSource.SetException(e);
					DataPointReceived -= handler;
					StopDataAcquisition();
				}
			};
			DataPointReceived += handler;
			return m_dataAcqTaskCompletionSource.Task;
		}

		/// <summary>
		/// Only an unfinished capture is cancelled; errors while cancelling are logged and not
		/// thrown.
		/// </summary>
		public void CancelDataAcqTask()
		{
			try
			{
				if (m_dataAcqTaskCompletionSource?.Task.IsCompleted == false)
				{
					m_dataAcqTaskCompletionSource?.SetCanceled();
				}
			}
			catch (Exception e)
			{
				MessageWindowLogger.LogMessage(e);
			}
		}

		/// <summary>
		/// Interface entry point for a capture; the returned task is the one from GetDataAcqPoints.
		/// </summary>
		Task<List<IDataAcqPoint>> ISwScope.StartDataAcqTask(double captureTimeMs, IProgress<bool> readyToTrigger, bool waitForMotion)
		{
			Task<List<IDataAcqPoint>> task = GetDataAcqPoints(captureTimeMs, readyToTrigger, waitForMotion);
			TaskAwaiter<List<IDataAcqPoint>> awaiter = task.GetAwaiter();
			awaiter.OnCompleted(delegate
			{
			});
			return task;
		}

		/// <summary>
		/// Polls the device and moves every available point into the shared queue, sleeping 10 ms
		/// when none are waiting or a read fails. Device read errors are swallowed so the loop keeps
		/// polling until its token is cancelled.
		/// </summary>
		private void ReadDataPoints(CancellationToken token)
		{
			try
			{
				while (!token.IsCancellationRequested)
				{
					token.ThrowIfCancellationRequested();
					try
					{
						if (m_dataAcquisition.DataAcqPointsAvailable() > 0)
						{
							try
							{
								m_dataAcquisition.GetDataAcqPoints(m_dataPoints);
							}
							catch (Exception)
							{
								Thread.Sleep(10);
							}
						}
						else
						{
							Thread.Sleep(10);
						}
					}
					catch
					{
					}
				}
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Takes one point at a time with a 5 ms timeout and raises DataPointReceived on this
		/// background thread, passing the point as the sender. Invalid points are logged and
		/// replaced by an empty point so listeners still receive a sample for that slot. Errors
		/// inside the loop, including a listener's exception, are swallowed; cancellation ends it
		/// through the loop condition.
		/// </summary>
		private void DataPointNotifier(CancellationToken token)
		{
			try
			{
				while (!token.IsCancellationRequested)
				{
					token.ThrowIfCancellationRequested();
					try
					{
						if (m_dataPoints.TryTake(out var item, 5, token))
						{
							if (!item.Valid)
							{
								MessageWindowLogger.LogMessage("Data acquisition gap in the stream due to invalid sequence.", m_nodeAddress, isError: false);
								item = new EmptyDataAcqPoint(item);
							}
							this.DataPointReceived?.Invoke(item, EventArgs.Empty);
						}
						else
						{
							Thread.Sleep(10);
						}
					}
					catch
					{
					}
				}
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// The device is told to stop only when running, but the reader task is always cancelled
		/// and forgotten. This lets the next StartDataAcquisition create a fresh reader.
		/// </summary>
		public void StopDataAcquisition()
		{
			try
			{
				if (DataAcqRunning)
				{
					m_dataAcquisition.StopDataAcquisition();
					DataAcqRunning = false;
				}
			}
			catch (Exception e)
			{
				TekLogger.LogError(e, "StopDataAcquisition", "C:\\GIT\\Customer Applications\\ClearView3\\clearview-3.0\\Model\\Nodes\\Scope\\SwScope.cs", 857);
			}
			finally
			{
				m_cancellationTokenSource?.Cancel();
				m_cancellationTokenSource?.Dispose();
				m_cancellationTokenSource = null;
				m_readDataPointsTask = null;
			}
		}

		/// <summary>
		/// The four-signal 2 µs mode is never set on the device directly. It is stored as
		/// two-signal mode plus the oversampling field set to 1, and the getter rebuilds it from
		/// those two. Without the field the device mode is returned as is.
		/// </summary>
		public AcqMode AcquisitionMode
		{
			get
			{
				if (m_overSamplingFld != null && m_overSamplingFld.Value == 1 && m_dataAcquisition.AcquisitionMode == AcqMode.SingleChannel)
				{
					return AcqMode.SingleChannelOversampled;
				}
				return m_dataAcquisition.AcquisitionMode;
			}
			set
			{
				AcqMode acqMode = value;
				if (m_overSamplingFld != null)
				{
					if (value == AcqMode.SingleChannelOversampled)
					{
						acqMode = AcqMode.SingleChannel;
						m_overSamplingFld.ValueSetRequest(1u);
					}
					else
					{
						m_overSamplingFld.ValueSetRequest(0u);
					}
				}
				// Four-signal 4 µs mode needs firmware major version 2 or above; otherwise it
				// becomes two-signal. With no firmware version parameter the comparison is false
				// and the mode is kept.
				if (acqMode == AcqMode.DualChannel && m_firmwareVersion?.Major < 2)
				{
					acqMode = AcqMode.SingleChannel;
				}
				try
				{
					m_dataAcquisition.AcquisitionMode = acqMode;
				}
				catch (Exception e)
				{
					TekLogger.LogError(e, "AcquisitionMode", "C:\\GIT\\Customer Applications\\ClearView3\\clearview-3.0\\Model\\Nodes\\Scope\\SwScope.cs", 903);
				}
				// Raised even when the device rejected the mode, so listeners should read
				// AcquisitionMode again.
				m_acquisitionModeChanged.Invoke(this, EventArgs.Empty);
			}
		}

		public IWeakEvent<EventArgs> AcquisitionModeChanged => m_acquisitionModeChanged;

		/// <summary>
		/// Sample time grows with the number of interleaved signals: 4 in four-signal 4 µs mode, 2
		/// in plain two-signal mode, 1 otherwise. With a sample-rate value of 25 and four signals
		/// the result is 1000 * 4 * 25 / 1e6 = 0.1. Without a sample-rate parameter the result is
		/// 1.0.
		/// </summary>
		public double SampleTimeMs
		{
			get
			{
				int numSignals;
				switch (AcquisitionMode)
				{
				case AcqMode.DualChannel:
					numSignals = 4;
					break;
				default:
					numSignals = 1;
					break;
				case AcqMode.SingleChannel:
					numSignals = ((m_overSamplingFld != null && m_overSamplingFld.Value == 1) ? 1 : 2);
					break;
				}
				if (m_sampleRate != null)
				{
					return 1000.0 * (double)numSignals * m_sampleRate.Value / 1000000.0;
				}
				return 1.0;
			}
		}

		public uint DataAcqPointsAvailable()
		{
			return m_dataAcquisition.DataAcqPointsAvailable();
		}

		/// <summary>
		/// Compares the point's trace value at index 2 with the trigger level divided by the
		/// channel 1 amplitude. A trigger of 500 on an amplitude of 2000 gives 0.25, so a trace
		/// value of 0.2 is below. It returns false when either value is missing.
		/// </summary>
		public bool IsBelowTriggerLevel(IDataAcqPoint point)
		{
			double trace1Value = point[2];
			double? triggerLevel = TriggerLevel?.Value;
			double? monAmpl1Value = m_monAmplitude[1]?.Value;
			double? normalizedTriggerLevel;
			if (!(triggerLevel.HasValue && monAmpl1Value.HasValue))
			{
				normalizedTriggerLevel = default(double?);
			}
			else
			{
				normalizedTriggerLevel = new double?(triggerLevel.GetValueOrDefault() / monAmpl1Value.GetValueOrDefault());
			}
			if (normalizedTriggerLevel.HasValue)
			{
				return trace1Value < normalizedTriggerLevel.Value;
			}
			return false;
		}

		/// <summary>
		/// Mirror of IsBelowTriggerLevel with a strict greater-than. A value exactly at the level
		/// is neither above nor below.
		/// </summary>
		public bool IsAboveTriggerLevel(IDataAcqPoint point)
		{
			double trace1Value = point[2];
			double? triggerLevel = TriggerLevel?.Value;
			double? monAmpl1Value = m_monAmplitude[1]?.Value;
			double? normalizedTriggerLevel;
			if (!(triggerLevel.HasValue && monAmpl1Value.HasValue))
			{
				normalizedTriggerLevel = default(double?);
			}
			else
			{
				normalizedTriggerLevel = new double?(triggerLevel.GetValueOrDefault() / monAmpl1Value.GetValueOrDefault());
			}
			if (normalizedTriggerLevel.HasValue)
			{
				return trace1Value > normalizedTriggerLevel.Value;
			}
			return false;
		}

		/// <summary>
		/// Saved per-variable amplitude and filter lists keyed by channel index. Loading and
		/// persisting do nothing until this is assigned with an entry for the channel.
		/// </summary>
		public IDictionary<ushort, IList<ScopeVariableSettings>> ChannelVarSpecificSettings { get; set; }

		/// <summary>
		/// Changing it recomputes both channels' limits at once, since the position variables use a
		/// minimum of 8 in this mode.
		/// </summary>
		public bool TechSupportMode
		{
			get
			{
				return m_techSupportMode;
			}
			set
			{
				m_techSupportMode = value;
				UpdateMonAmplMinMax(0);
				UpdateMonAmplMinMax(1);
			}
		}

		/// <summary>
		/// Applies the limits for the channel's current variable. The per-division limits follow
		/// through the MinValueChanged and MaxValueChanged handlers attached in the constructor.
		/// </summary>
		private void UpdateMonAmplMinMax(ushort index)
		{
			if (index >= 2)
			{
				return;
			}
			ParamApplication<ushort> monVar = m_monVariable[index];
			ParamApplication<double> monAmpl = m_monAmplitude[index];
			if (monVar != null && monAmpl != null)
			{
				(double min, double max, double @default) defaultValues = GetDefaultMonAmplValues((ScopeVariable)monVar.Value);
				double min = defaultValues.min;
				double max = defaultValues.max;
				monAmpl.MinValue = min;
				monAmpl.MaxValue = max;
				monAmpl.UseMinMax = true;
			}
		}

		/// <summary>
		/// Drains every buffered point without raising DataPointReceived, leaving the queue empty.
		/// </summary>
		public void ClearDataPoints()
		{
			IDataAcqPoint point;
			do
			{
			}
			while (m_dataPoints.TryTake(out point));
		}

		/// <summary>
		/// Re-reads each existing channel from the device; the null check skips an absent channel
		/// 1.
		/// </summary>
		public void ReloadMonState()
		{
			if (m_monState[0] != null)
			{
				InitializeMonitor(0);
			}
			if (m_monState[1] != null)
			{
				InitializeMonitor(1);
			}
		}

		#region IDisposable Support
		private bool m_disposed;

		/// <summary>
		/// Stops the device and reader, cancels any pending capture, and ends the notifier task. It
		/// drops all DataPointReceived listeners and detaches from every parameter so later
		/// parameter changes no longer call into this object. A second call does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					StopDataAcquisition();
					CancelDataAcqTask();
					m_notifyCancellationTokenSource.Cancel();
					m_notifyCancellationTokenSource.Dispose();
					DataPointReceived = null;
					m_acquisitionModeChanged.Dispose();
					if (m_monAmplitude[0] != null)
					{
						m_monAmplitude[0].MinValueChanged.RemoveHandler(MonitorAmplitude0_MinChanged);
					}
					if (m_monAmplitude[0] != null)
					{
						m_monAmplitude[0].MaxValueChanged.RemoveHandler(MonitorAmplitude0_MaxChanged);
					}
					m_monVariable[0]?.ValueChanged.RemoveHandler(Monitor0Variable_Changed);
					if (m_monAmplitude[0] != null)
					{
						m_monAmplitude[0].ValueChanged.RemoveHandler(Monitor0Amplitude_Changed);
					}
					if (m_monFilter[0] != null)
					{
						m_monFilter[0].ValueChanged.RemoveHandler(Monitor0Filter_Changed);
					}
					if (m_monAmplitude[1] != null)
					{
						m_monAmplitude[1].MinValueChanged.RemoveHandler(MonitorAmplitude1_MinChanged);
					}
					if (m_monAmplitude[1] != null)
					{
						m_monAmplitude[1].MaxValueChanged.RemoveHandler(MonitorAmplitude1_MaxChanged);
					}
					m_monVariable[1]?.ValueChanged.RemoveHandler(Monitor1Variable_Changed);
					if (m_monAmplitude[1] != null)
					{
						m_monAmplitude[1].ValueChanged.RemoveHandler(Monitor1Amplitude_Changed);
					}
					if (m_monFilter[1] != null)
					{
						m_monFilter[1].ValueChanged.RemoveHandler(Monitor1Filter_Changed);
					}
					if (m_sampleRate != null)
					{
						m_sampleRate.ValueChanged.RemoveHandler(MonitorParam_ValueChanged);
					}
					if (m_speedLim != null)
					{
						m_speedLim.ValueChanged.RemoveHandler(MonitorParam_ValueChanged);
					}
					if (m_encDens != null)
					{
						m_encDens.ValueChanged.RemoveHandler(MonitorParam_ValueChanged);
					}
					if (m_stepResActive != null)
					{
						m_stepResActive.ValueChanged.RemoveHandler(MonitorParam_ValueChanged);
					}
					if (m_busVMax != null)
					{
						m_busVMax.ValueChanged.RemoveHandler(MonitorParam_ValueChanged);
					}
					if (m_iMax != null)
					{
						m_iMax.ValueChanged.RemoveHandler(MonitorParam_ValueChanged);
					}
					if (m_adcMax != null)
					{
						m_adcMax.ValueChanged.RemoveHandler(MonitorParam_ValueChanged);
					}
					if (m_devID != null)
					{
						m_devID.ValueChanged.RemoveHandler(MonitorParam_ValueChanged);
					}
					if (m_firmwareType != null)
					{
						m_firmwareType.ValueChanged.RemoveHandler(MonitorParam_ValueChanged);
					}
					if (m_hwPlatform != null)
					{
						m_hwPlatform.ValueChanged.RemoveHandler(MonitorParam_ValueChanged);
					}
				}
				m_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
