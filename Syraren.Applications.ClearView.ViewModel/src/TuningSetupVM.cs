/*
 * Backs the tuning screen for one motor node. It reads the node's gain, monitor and motor
 * parameters once at construction, wraps the gains and tuning-config bits in view models for
 * binding, and keeps event handlers on them until Dispose removes them. Any change to a saved gain
 * outside tuning initialization marks the config file source field. The Store and Recall commands
 * copy the fourteen saved parameters into one of two tune sets, or request them back from it.
 * Those sets are kept in the persistent settings under the node key and serial number. The three
 * setup commands zero a group of gains and flags, then program monitor 0 and the motion generator
 * with a jog or a relative move sized from the motor and encoder values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
	/// <summary>
	/// Holds one node for its whole life and subscribes to that node's access level and to the
	/// network tree; only Dispose removes those handlers, so every instance must be disposed to
	/// drop them.
	/// </summary>
	public class TuningSetupVM : ObservableObject, IRebindToActiveNode, IDisposable
	{
		/// <summary>
		/// Parameterless form for the view: takes the active node, the factories, the settings and
		/// the network tree from the ClearView.Instance singleton and builds a new
		/// MotionGeneratorVM, which this instance then owns and disposes.
		/// </summary>
		public TuningSetupVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, Field.FieldVMFactory.Instance, ClearView.Instance.Settings, new MotionGeneratorVM(), ClearView.Instance.NetworkTree)
		{
		}

		/// <summary>
		/// Choices for the anti-hunt selector; AntiHuntContent compares the chosen text with ON
		/// without regard to case, so any other entry means off.
		/// </summary>
		public IReadOnlyList<string> AntiHuntContentOptions { get; } = new[] { ON, OFF };
		
		/// <summary>
		/// Dependencies are passed in so they can be replaced. node must not be null. The node type
		/// checks run before any parameter is read or any handler is added, so a rejected node
		/// leaves nothing subscribed.
		/// </summary>
		internal TuningSetupVM(Model.Nodes.INode node, IParamVMFactory paramVmFactory, Field.IFieldVMFactory fieldVmFactory, PersistentAppSettings settings, MotionGeneratorVM motionGeneratorVM, Model.Networks.INetworkTree networkTree)
		{
			m_node = node ?? throw new ArgumentNullException(nameof(node));
			
			// Only the three listed node IDs pass unless the settings report a software developer;
			// in that case other IDs get through, which is why the I/O hub check below can still
			// be reached.
			if (node.NodeID != sFndCLIWrapper.cliNodeIds.NODEID_EC &&
				node.NodeID != sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE &&
				node.NodeID != sFndCLIWrapper.cliNodeIds.NODEID_IP &&
				!settings.SoftwareDeveloper())
			{
				throw new NotSupportedException("Window not supported for non-EC/IP motors.");
			}

			if (node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP_HUB)
			{
				throw new NotSupportedException("Window not supported for I/O Hubs.");
			}

			// TryGetParam fills each field with the node's parameter. The fields are nullable and
			// later writes use ?., so a parameter the node lacks is skipped rather than failing.
			// The exception is the four motor values that SetupVelTuning requires.
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.IMax, out m_iMax);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.SerialNumber, out m_serialNumber);
			
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.Kv, out m_kv);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.KpOut, out m_kpOut);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.KiOut, out m_kiOut);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.KpZero, out m_kpZero);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.KiZero, out m_kiZero);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.Knv, out m_knv);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.Kfv, out m_kfv);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.Kfa, out m_kfa);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.Kfj, out m_kfj);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.TorqueBias, out m_trqBias);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.Kip, out m_kip);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.Kii, out m_kii);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.Kr, out m_kr);
			// CONFIG_TUNE is read through the base interface because it is a bit field; it is
			// saved and recalled as raw bits rather than as an int or double.
			m_node.TryGetParamBase(sFndCLIWrapper.ParameterKeys.ConfigTune, out m_configTune);

			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.Kpl, out m_kpl);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.TargetWin, out m_targetWindow);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.StabWin, out m_stabilityWindow);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.DriveFineTune, out m_fineTunePosn);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.MotorOhms, out m_ohms);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.BusVoltageMeas, out m_busVolts);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.RmsLimit, out m_rmsLimit);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.MotorKe, out m_ke);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.MonitorVariable, out m_monVar0);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.MonitorAmplitude, out m_monAmplitude0);
			m_node.TryGetParam(sFndCLIWrapper.ParameterKeys.MonitorFiltered, out m_monFilter0);

			// Both events go to the same handler, which only re-raises Enabled, so a tree change
			// and an access level change are treated alike.
			m_settings = settings;
			m_accessLevel = m_node.NodeAccessLevel;
			m_networkTree = networkTree;
			m_networkTree.NetworkTreeChanged.AddHandler(Node_AccessLevelChanged);
			m_node.NodeAccessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
			
			MotionGeneratorVM = motionGeneratorVM;
			// Puts the shared motion generator in tune mode before any setup command programs a
			// move on it.
			MotionGeneratorVM.TuneMode = true;

			// Item2 of each TryCreate result is the bound view model; every one of them is
			// disposed in Dispose.
			Kv = paramVmFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.Kv, ParamNameFormat.ConfigReport).Item2;
			KpOut = paramVmFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.KpOut, ParamNameFormat.ConfigReport).Item2;
			KiOut = paramVmFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.KiOut, ParamNameFormat.ConfigReport).Item2;
			KpZero = paramVmFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.KpZero, ParamNameFormat.ConfigReport).Item2;
			KiZero = paramVmFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.KiZero, ParamNameFormat.ConfigReport).Item2;
			Knv = paramVmFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.Knv, ParamNameFormat.ConfigReport).Item2;
			Kfv = paramVmFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.Kfv, ParamNameFormat.ConfigReport).Item2;
			Kfa = paramVmFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.Kfa, ParamNameFormat.ConfigReport).Item2;
			Kfj = paramVmFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.Kfj, ParamNameFormat.ConfigReport).Item2;
			TrqBias = paramVmFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.TorqueBias, ParamNameFormat.ConfigReport).Item2;
			Kip = paramVmFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.Kip, ParamNameFormat.ConfigReport).Item2;
			Kii = paramVmFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.Kii, ParamNameFormat.ConfigReport).Item2;
			Kr = paramVmFactory.TryCreate(m_node, sFndCLIWrapper.ParameterKeys.Kr, ParamNameFormat.ConfigReport).Item2;

			// All six field view models are views onto single named fields inside the CONFIG_TUNE
			// bit field; the two with labels take their display names from the constants below.
			AntiHunt = fieldVmFactory.Create(m_node, sFndCLIWrapper.ParameterKeys.ConfigTune, "AntiHunt", ANTIHUNT_LABEL_NAME);
			MtrVelocityEst = fieldVmFactory.Create(m_node, sFndCLIWrapper.ParameterKeys.ConfigTune, "MtrVelocityEst", MTR_VEL_EST_LABEL_NAME);
			PosnGainTrack = fieldVmFactory.Create(m_node, sFndCLIWrapper.ParameterKeys.ConfigTune, "TrackGains");
			DisableNonlinearGains = fieldVmFactory.Create(m_node, sFndCLIWrapper.ParameterKeys.ConfigTune, "DisableNonLinearGains");
			m_enableFineTuning = fieldVmFactory.Create(m_node, sFndCLIWrapper.ParameterKeys.ConfigTune, "EnableFineTuning");
			m_configFileSource = fieldVmFactory.Create(m_node, sFndCLIWrapper.ParameterKeys.ConfigTune, "ConfigFileSource");

			// The parameters that Store and Recall move as a unit. Each key is also cast to int to
			// index the IntSet, DoubleSet or BitFieldSet of a tune set, so the keys must stay
			// distinct. An entry is null when the node lacks that parameter.
			m_savedParams = new Dictionary<sFndCLIWrapper.ParameterKeys, Model.Parameters.IParameterBase>()
			{
				{sFndCLIWrapper.ParameterKeys.Kv, m_kv},
				{sFndCLIWrapper.ParameterKeys.KpOut, m_kpOut},
				{sFndCLIWrapper.ParameterKeys.KiOut, m_kiOut},
				{sFndCLIWrapper.ParameterKeys.KpZero, m_kpZero},
				{sFndCLIWrapper.ParameterKeys.KiZero, m_kiZero},
				{sFndCLIWrapper.ParameterKeys.Knv, m_knv},
				{sFndCLIWrapper.ParameterKeys.Kfv, m_kfv},
				{sFndCLIWrapper.ParameterKeys.Kfa, m_kfa},
				{sFndCLIWrapper.ParameterKeys.Kfj, m_kfj},
				{sFndCLIWrapper.ParameterKeys.TorqueBias, m_trqBias},
				{sFndCLIWrapper.ParameterKeys.Kip, m_kip},
				{sFndCLIWrapper.ParameterKeys.Kii, m_kii},
				{sFndCLIWrapper.ParameterKeys.Kr, m_kr},
				{sFndCLIWrapper.ParameterKeys.ConfigTune, m_configTune}
			};

			// Only int and double parameters get Param_ValueChanged, so edits to CONFIG_TUNE bits
			// never mark the config source. Dispose repeats the same type tests to remove exactly
			// these handlers.
			foreach (var param in m_savedParams.Values)
			{
				if (param is Model.Parameters.IParameter<int> intParam)
				{
					intParam.ValueChanged.AddHandler(Param_ValueChanged);
				}
				else if (param is Model.Parameters.IParameter<double> doubleParam)
				{
					doubleParam.ValueChanged.AddHandler(Param_ValueChanged);
				}
			}

			// The array index equals the tune set number passed to StoreSettings. The work runs on
			// a thread pool task, so the settings update stays off the UI thread.
			StoreClick = new[]
			{
				new RelayCommandWrapper(
					() =>
					{
						Task.Run(() => StoreSettings(0));
					}),
				new RelayCommandWrapper(
					() =>
					{
						Task.Run(() => StoreSettings(1));
					})
			};

			// CanExecute comes from CheckForRecall, so a recall button stays disabled until that
			// slot has been stored for this motor; StoreSettings refreshes the button afterwards.
			RecallClick = new[]
			{
				new RelayCommandWrapper(
					() =>
					{
						Task.Run(() => RecallSettings(0));
					},
					() => CheckForRecall(0)),
				new RelayCommandWrapper(
					() =>
					{
						Task.Run(() => RecallSettings(1));
					},
					() => CheckForRecall(1))
			};

			SetupKVTune = new RelayCommandWrapper(
				() =>
				{
					SetupVelTuning();
				});

			SetupKPTune = new RelayCommandWrapper(
				() =>
				{
					SetupPosnTuning();
				});

			SetupStepRespTune = new RelayCommandWrapper(
				() =>
				{
					SetupStepRespTuning();
				});
			
			// Handlers are added only after every field exists. Each is then called once by hand,
			// so the bound text and flags show the node's current values from the start.
			AntiHunt.ValueChanged.AddHandler(AntiHunt_ValueChanged);
			MtrVelocityEst.ValueChanged.AddHandler(MtrVelocityEst_ValueChanged);
			PosnGainTrack.ValueChanged.AddHandler(PosnGainTrack_ValueChanged);

			AntiHunt_ValueChanged(this, EventArgs.Empty);
			MtrVelocityEst_ValueChanged(this, EventArgs.Empty);
			PosnGainTrack_ValueChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Node types this view model can rebind to, taken from the shared all-motors list; the
		/// constructor applies its own narrower check.
		/// </summary>
		public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => NodeAllowLists.AllMotors;

		/// <summary>
		/// <see cref="MotionGeneratorVM"/>
		/// </summary>
		public MotionGeneratorVM MotionGeneratorVM { get; }
		
		public static NetworkTree.NetworkTreeVM NetworkTreeVM => ClearView.Instance.NetworkTreeVM;
		/// <summary>
		/// <see cref="NetworkTreeVM.Enabled"/>
		/// </summary>
		public bool Enabled => (m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.TUNE);
		
		/// <summary>
		/// Runs for both network tree and access level changes. Only Enabled depends on them, so
		/// only that property is raised; it is true at Level1 or above.
		/// </summary>
		private void Node_AccessLevelChanged(object s, EventArgs e)
			=> OnPropertyChanged(nameof(Enabled));
		#region Bindable Collections and Properties

		private string m_antiHuntContent;
		/// <summary>
		/// Text form of the AntiHunt bit. The field is written only when SetProperty reports a
		/// change, so the round trip through AntiHunt_ValueChanged ends on its second pass instead
		/// of looping. Example: "on" sets the bit true, while "OFF" or any other text sets it
		/// false.
		/// </summary>
		public string AntiHuntContent
		{
			get => m_antiHuntContent;
			[MemberNotNull(nameof(m_antiHuntContent))]
			set
			{
				if (SetProperty(ref m_antiHuntContent, value))
				{
					AntiHunt.ValueBool = value.Equals(ON, StringComparison.OrdinalIgnoreCase);
				}
			}
		}

		[MemberNotNull(nameof(m_antiHuntContent))]
		public void AntiHunt_ValueChanged(object sender, EventArgs e)
		{
			AntiHuntContent = AntiHunt.ValueBool ? ON : OFF;
		}

		/// <summary>
		/// Last value accepted by the MtrVelocityEst field, kept as a number and shown as text in
		/// the current culture.
		/// </summary>
		private uint m_mtrVelocityEstContent;

		public string MtrVelocityEstContent
		{
			get => m_mtrVelocityEstContent.ToString(System.Globalization.CultureInfo.CurrentCulture);
			[MemberNotNull(nameof(m_mtrVelocityEstContent))]
			set
			{
				uint intValue;
				try
				{
					// Parses as a double so that decimals and out-of-range numbers can be clamped
					// before the uint cast, which truncates. Example: "12.7" becomes "12", "-5"
					// becomes "0", and a value above uint.MaxValue becomes uint.MaxValue.
					var floatValue = double.Parse(value, CultureInfo.CurrentCulture);
					if (floatValue > uint.MaxValue)
					{
						floatValue = uint.MaxValue;
					}
					if (floatValue < 0)
					{
						floatValue = 0;
					}
					
					value = ((uint)floatValue).ToString(CultureInfo.CurrentCulture);
				}
				catch (OverflowException)
				{
					// An OverflowException also maps to the largest uint. Any other parse failure
					// leaves the typed text as it is for ValueValidate to handle.
					value = uint.MaxValue.ToString(CultureInfo.CurrentCulture);
				}
				catch
				{

				}
				
				// The field's own validation has the final say on the text. The field is written
				// only when the result parses and differs from the value now shown.
				value = MtrVelocityEst.ValueValidate(value);
				
				if (uint.TryParse(value, out intValue) && m_mtrVelocityEstContent != intValue)
				{
					MtrVelocityEst.ValueUInt = intValue;
				}

				// Always reloads the shown value from the field, so text the field rejected or
				// adjusted is replaced by what the field actually holds.
				SetProperty(ref m_mtrVelocityEstContent, MtrVelocityEst.ValueUInt);
			}
		}

		[MemberNotNull(nameof(m_mtrVelocityEstContent))]
		private void MtrVelocityEst_ValueChanged(object sender, EventArgs e)
		{
			// Pushes the field's value back through the setter. Because that value is already
			// valid, the setter writes nothing to the field and only refreshes the display.
			MtrVelocityEstContent = MtrVelocityEst.ValueUInt.ToString(CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Reads and writes the TrackGains bit directly, and the equality check skips writes that
		/// would not change it. Change notification comes from PosnGainTrack_ValueChanged, not from
		/// this setter.
		/// </summary>
		public bool EnableTrackGainsBool {
			get => PosnGainTrack.ValueBool;
			set
			{
				if (PosnGainTrack.ValueBool != value)
				{
					PosnGainTrack.ValueBool = value;
				}
			}
		}

		private void PosnGainTrack_ValueChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(EnableTrackGainsBool));
		}

		/// <summary>
		/// Runs when any saved int or double gain changes. A null TuningAdjuster counts as not
		/// initializing, so a change then always marks the config file source; during
		/// initialization changes are ignored. The comparison avoids writing the same value again
		/// and raising another change.
		/// </summary>
		private void Param_ValueChanged(object sender, EventArgs e)
		{
			if (m_node.TuningAdjuster?.Initializing != true)
			{
				if (m_configFileSource.ValueUInt != 2)
				{
					m_configFileSource.ValueUInt = 2;
				}
			}
		}
		#endregion

		#region Store Settings Button

		public IRelayCommand[] StoreClick { get; }

		/// <summary>
		/// Copies the current values of the saved parameters into tune set index for this motor.
		/// Nothing is stored when the node key and serial number cannot be read.
		/// </summary>
		private void StoreSettings(int index)
		{
			if (m_node.GetKeyAndSerialNumber(out string key, out var serialNumber) == false)
			{
				return;
			}
			int serialNum = serialNumber.Value;
			// Builds whichever level is missing: the key's dictionary, the serial number's
			// settings, or the tune set slot. An existing slot is reused in place, so entries for
			// parameters that are skipped this time keep their earlier values.
			if (!m_settings.MotorSpecificSettings.ContainsKey(key))
			{
				m_settings.MotorSpecificSettings[key] = new Dictionary<int, Model.Nodes.MotorSpecificSettings>() { { serialNum, new Model.Nodes.MotorSpecificSettings() } };
				m_settings.MotorSpecificSettings[key][serialNum].MotionSettings.LoadedTuneSet[index] = new Model.MotionGen.TuneSet();
			}
			else if (!m_settings.MotorSpecificSettings[key].ContainsKey(serialNum))
			{
				m_settings.MotorSpecificSettings[key][serialNum] = new Model.Nodes.MotorSpecificSettings();
				m_settings.MotorSpecificSettings[key][serialNum].MotionSettings.LoadedTuneSet[index] = new Model.MotionGen.TuneSet();
			}
			else if (!m_settings.MotorSpecificSettings[key][serialNum].MotionSettings.LoadedTuneSet.ContainsKey(index))
			{
				m_settings.MotorSpecificSettings[key][serialNum].MotionSettings.LoadedTuneSet[index] = new Model.MotionGen.TuneSet();
			}

			// Each value goes to the set that matches its runtime type; a null entry matches no
			// pattern and is skipped.
			foreach (sFndCLIWrapper.ParameterKeys paramIdx in m_savedParams.Keys)
			{
				if (m_savedParams[paramIdx] is Model.Parameters.IParameter<int> intParam)
				{
					m_settings.MotorSpecificSettings[key][serialNum].MotionSettings.LoadedTuneSet[index].IntSet[(int)paramIdx] = intParam.Value;
				}
				else if (m_savedParams[paramIdx] is Model.Parameters.IParameter<double> doubleParam)
				{
					m_settings.MotorSpecificSettings[key][serialNum].MotionSettings.LoadedTuneSet[index].DoubleSet[(int)paramIdx] = doubleParam.Value;
				}
				else if (m_savedParams[paramIdx] is Model.Parameters.IBitFieldParam bitfieldParam)
				{
					m_settings.MotorSpecificSettings[key][serialNum].MotionSettings.LoadedTuneSet[index].BitFieldSet[(int)paramIdx] = bitfieldParam.ValueRaw;
				}
			}
			// Raises the settings' change notice, then refreshes the matching recall button, which
			// may now be enabled for the first time.
			m_settings.MotorSpecificSettings[key][serialNum].MotionSettings.NotifyLoadedTuningSetChanged();

			RecallClick[index].NotifyCanExecuteChanged();
		}
		#endregion

		#region Recall Settings Button
		public IRelayCommand[] RecallClick { get; }

		/// <summary>
		/// Sends a value request for every saved parameter from tune set index. If the slot is
		/// missing, for example because it was removed after the button was enabled, the button
		/// state is refreshed and nothing is sent.
		/// </summary>
		private void RecallSettings(int index)
		{
			if (!CheckForRecall(index))
			{
				RecallClick[index].NotifyCanExecuteChanged();
				return;
			}
			if (m_node.GetKeyAndSerialNumber(out string key, out var serialNumber) == false)
			{
				return;
			}
			int serialNum = serialNumber.Value;
			// Uses the same type tests as StoreSettings, so each parameter is read back from the
			// set it was written to.
			foreach (sFndCLIWrapper.ParameterKeys paramIdx in m_savedParams.Keys)
			{
				if (m_savedParams[paramIdx] is Model.Parameters.IParameter<int> intParam)
				{
					intParam.ValueSetRequest(m_settings.MotorSpecificSettings[key][serialNum].MotionSettings.LoadedTuneSet[index].IntSet[(int)paramIdx]);
				}
				else if (m_savedParams[paramIdx] is Model.Parameters.IParameter<double> doubleParam)
				{
					doubleParam.ValueSetRequest(m_settings.MotorSpecificSettings[key][serialNum].MotionSettings.LoadedTuneSet[index].DoubleSet[(int)paramIdx]);
				}
				else if (m_savedParams[paramIdx] is Model.Parameters.IBitFieldParam bitfieldParam)
				{
					bitfieldParam.ValueSetRequest(m_settings.MotorSpecificSettings[key][serialNum].MotionSettings.LoadedTuneSet[index].BitFieldSet[(int)paramIdx]);
				}
			}
		}

		/// <summary>
		/// True only when the key, the serial number and the slot index all exist in
		/// MotorSpecificSettings. It serves both as the recall commands' CanExecute and as the
		/// guard inside RecallSettings.
		/// </summary>
		private bool CheckForRecall(int index)
		{
			if (m_node.GetKeyAndSerialNumber(out string key, out var serialNumber) == false)
			{
				return false;
			}
			int serialNum = serialNumber.Value;
			if (!m_settings.MotorSpecificSettings.ContainsKey(key) ||
				!m_settings.MotorSpecificSettings[key].ContainsKey(serialNum) ||
				!m_settings.MotorSpecificSettings[key][serialNum].MotionSettings.LoadedTuneSet.ContainsKey(index))
			{
				return false;
			}
			return true;
		}
		#endregion

		#region Velocity Tune Button
		public IRelayCommand SetupKVTune { get; }
		#endregion Velocity Tune Button

		#region Position Tune Button
		public IRelayCommand SetupKPTune { get; }
		#endregion

		#region Step Response Tune Button
		public IRelayCommand SetupStepRespTune { get; }
		#endregion Step Response Tune Button

		#region Application Methods
		/// <summary>
		/// Prepares a velocity loop test. It zeros the shared gain group and Kv, sizes a jog
		/// acceleration from the motor's electrical limits, scales monitor 0 to that acceleration
		/// and sends the jog to the motion generator with the stimulus off.
		/// </summary>
		private void SetupVelTuning()
		{
			const double DEF_ACCEL_RATE = 750.0;
			const double DEF_JOG_RATE = 500.0;
			const double DEF_MON_SCALE_VEL = 2.5;

			// The resets and the Kv request are sent before the parameter check, so they take
			// effect even when the check below throws.
			ResetParamsAndFields();
			m_kv?.ValueSetRequest(0);
			
			if (m_busVolts == null || m_ohms == null || m_rmsLimit == null || m_ke == null)
			{
				throw new InvalidOperationException($"{nameof(TuningSetupVM)}.{nameof(SetupVelTuning)}. Required parameters are not available");
			}
				
			var busVoltsV = m_busVolts.Value;
			var motorResOhms = m_ohms.Value;
			var motorRmsAmps = m_rmsLimit.Value;
			var motorBackEmfVolts = m_ke.Value;

			// Example with a 75 V bus, 1 ohm, 5 A RMS, back EMF 10 and effEncDens 8000:
			// accelRateCts = 0.75*(75-1*5)/(10+1)*1000 ≈ 4773, so the lower 750 wins. Then
			// accRateSim = 750*8000/60000 = 100 and the monitor amplitude becomes 2.5*100 = 250.
			// Math.Abs keeps a negative encoder density from flipping the sign.
			var effEncDens = MotionGeneratorVM.EffEncDens.Value;
	
			//Maximum trapezoidal profile acceleration, in counts/sec^2
			var accelRateCts = 0.75 * (busVoltsV - motorResOhms * motorRmsAmps) / (motorBackEmfVolts + 1) * 1000;
	
			//Let Acc_Rate_Sim represent the actual acceleration we will be commanding while tuning.
			var accRateSim = (Math.Min(DEF_ACCEL_RATE, accelRateCts) * Math.Abs(effEncDens)) / 60000.0;
	
			//Velocity KV tuning Monitor0
			m_monVar0?.ValueSetRequest(5); //PnVL = velocity loop command
			m_monAmplitude0?.ValueSetRequest(DEF_MON_SCALE_VEL * accRateSim);
			m_monFilter0?.ValueSetRequest(0);

			try
			{
				// Sends a JOG with accRateSim and DEF_JOG_RATE and leaves the stimulus off; the
				// monitor and gain requests above are not undone if this throws.
				MotionGeneratorVM.UpdateAndSetStimOff(Model.MotionGen.MotionTypes.Velocity, accRateSim, DEF_JOG_RATE);
			}
			catch
			{
				//e will be shown by MotionGeneratorVM
			}
		}

		/// <summary>
		/// Position tuning is the step response setup preceded by the reset; calling
		/// SetupStepRespTuning alone leaves the current gains in place.
		/// </summary>
		private void SetupPosnTuning()
		{
			ResetParamsAndFields();
			SetupStepRespTuning();
		}

		/// <summary>
		/// Sets monitor 0 and a REL_1 move of DEF_MOVE_ANGLE_DEG degrees converted to counts.
		/// Example with effEncDens 8000: moveDistSimCts = 30*8000/360 ≈ 666.7 counts, and the
		/// monitor amplitude is about 666.7*2.667 ≈ 1778. Unlike the velocity setup, effEncDens is
		/// used here with its sign.
		/// </summary>
		private void SetupStepRespTuning()
		{
			const double DEF_MOVE_ANGLE_DEG = 30.0;
			const double DEF_MOVE_RATE_RPS = 1000.0;
			const double DEF_MON_SCALE_POSN = 2.6666666666666665;

			var effEncDens = MotionGeneratorVM.EffEncDens.Value;

			//Load, count
			var moveDistSimCts = DEF_MOVE_ANGLE_DEG * effEncDens / 360.0;
			
			//Position KP Tuning Monitor0
			m_monVar0?.ValueSetRequest(27);//FXVL = Motor Filtered Velociy
			m_monAmplitude0?.ValueSetRequest(moveDistSimCts * DEF_MON_SCALE_POSN);
			m_monFilter0?.ValueSetRequest(0);
			try
			{
				MotionGeneratorVM.UpdateAndSetStimOff(Model.MotionGen.MotionTypes.Position, moveDistSimCts, DEF_MOVE_RATE_RPS);
			}
			catch
			{
				//e will be shown by MotionGeneratorVM
			}
		}
		#endregion Application Methods

		#region Set / Reset
		/// <summary>
		/// Shared by the velocity and position setups. Zeros the loop and feed-forward gains, the
		/// torque bias and both position windows, and sets the fine-tune position filter to 19. It
		/// also sets the tuning bits: anti-hunt off, gain tracking on, fine tuning off and
		/// nonlinear gains disabled. Kv, Kip, Kii and Kr are not touched here.
		/// </summary>
		private void ResetParamsAndFields()
		{
			m_kiOut?.ValueSetRequest(0);
			m_kpOut?.ValueSetRequest(0);
			m_kpl?.ValueSetRequest(0.0);
			m_kfa?.ValueSetRequest(0);
			m_kfj?.ValueSetRequest(0);
			m_trqBias?.ValueSetRequest(0.0);
			m_kpZero?.ValueSetRequest(0);
			m_kiZero?.ValueSetRequest(0);
			m_targetWindow?.ValueSetRequest(0);
			m_stabilityWindow?.ValueSetRequest(0);
			m_knv?.ValueSetRequest(0);
			m_kfv?.ValueSetRequest(0);
			m_fineTunePosn?.ValueSetRequest(19);
			AntiHunt.ValueBool = false;
			PosnGainTrack.ValueBool = true;
			m_enableFineTuning.ValueBool = false;
			DisableNonlinearGains.ValueBool = true;
		}
		#endregion Set / Reset

		#region Element

		/// <summary>
		/// Bindable views of the thirteen numeric gains in m_savedParams; all are owned here and
		/// disposed in Dispose.
		/// </summary>
		public Parameter.IParameterVM Kv { get; }
		public Parameter.IParameterVM KpOut { get; }
		public Parameter.IParameterVM KiOut { get; }
		public Parameter.IParameterVM KpZero { get; }
		public Parameter.IParameterVM KiZero { get; }
		public Parameter.IParameterVM Knv { get; }
		public Parameter.IParameterVM Kfv { get; }
		public Parameter.IParameterVM Kfa { get; }
		public Parameter.IParameterVM Kfj { get; }
		public Parameter.IParameterVM TrqBias { get; }
		public Parameter.IParameterVM Kip { get; }
		public Parameter.IParameterVM Kii { get; }
		public Parameter.IParameterVM Kr { get; }


		/// <summary>
		/// Views onto CONFIG_TUNE bits. The first three also drive AntiHuntContent,
		/// MtrVelocityEstContent and EnableTrackGainsBool through their ValueChanged handlers.
		/// </summary>
		public Field.IFieldVM AntiHunt { get; }
		public Field.IFieldVM MtrVelocityEst { get; }
		public Field.IFieldVM PosnGainTrack { get; }
		public Field.IFieldVM DisableNonlinearGains { get; }
		

		#region IDisposable Support
		/// <summary>
		/// Set after the first Dispose, so a second call does nothing.
		/// </summary>
		private bool m_disposed = false;
		private readonly Dictionary<sFndCLIWrapper.ParameterKeys, Model.Parameters.IParameterBase> m_savedParams;
		private readonly Model.Networks.INetworkTree m_networkTree;
		private readonly Model.Nodes.AccessLevel.INodeAccessLevel m_accessLevel;
		private readonly PersistentAppSettings m_settings;

		/// <summary>
		/// Removes every handler the constructor added, then disposes the field and parameter view
		/// models and the motion generator. With disposing false, only the flag is set.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					m_networkTree.NetworkTreeChanged.RemoveHandler(Node_AccessLevelChanged);
					m_node.NodeAccessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
					AntiHunt.ValueChanged.RemoveHandler(AntiHunt_ValueChanged);
					MtrVelocityEst.ValueChanged.RemoveHandler(MtrVelocityEst_ValueChanged);
					PosnGainTrack.ValueChanged.RemoveHandler(PosnGainTrack_ValueChanged);

					foreach (var param in m_savedParams.Values)
					{
						if (param is Model.Parameters.IParameter<int> intParam)
						{
							intParam.ValueChanged.RemoveHandler(Param_ValueChanged);
						}
						else if (param is Model.Parameters.IParameter<double> doubleParam)
						{
							doubleParam.ValueChanged.RemoveHandler(Param_ValueChanged);
						}
					}

					m_enableFineTuning.Dispose();
					m_configFileSource.Dispose();
					Kv.Dispose();
					KpOut.Dispose();
					KiOut.Dispose();
					KpZero.Dispose();
					KiZero.Dispose();
					Knv.Dispose();
					Kfv.Dispose();
					Kfa.Dispose();
					Kfj.Dispose();
					TrqBias.Dispose();
					Kip.Dispose();
					Kii.Dispose();
					Kr.Dispose();
					AntiHunt.Dispose();
					MtrVelocityEst.Dispose();
					PosnGainTrack.Dispose();
					DisableNonlinearGains.Dispose();
					MotionGeneratorVM.Dispose();
				}

				m_disposed = true;
			}
		}


		//Cleanup up handlers in ViewModel.Dispose()
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
		#endregion

		//This content only, doesn't require notification
		private readonly Model.Parameters.IParameter<double>? m_iMax;
		/// <summary>
		/// Parameter references read once in the constructor. They are nullable because the node
		/// may not have every parameter, and the setup and reset methods write through them with ?.
		/// </summary>
		private readonly Model.Parameters.IParameter<int>? m_serialNumber;
		private readonly Model.Parameters.IParameter<ushort>? m_monVar0;
		private readonly Model.Parameters.IParameter<double>? m_monAmplitude0;
		private readonly Model.Parameters.IParameter<double>? m_monFilter0;
		private readonly Model.Parameters.IParameter<double>? m_kpl;
		private readonly Model.Parameters.IParameter<int>? m_targetWindow;
		private readonly Model.Parameters.IParameter<int>? m_stabilityWindow;
		private readonly Model.Parameters.IParameter<uint>? m_fineTunePosn;
		private readonly Model.Parameters.IParameter<double>? m_ohms;
		private readonly Model.Parameters.IParameter<double>? m_busVolts;
		private readonly Model.Parameters.IParameter<double>? m_rmsLimit;
		private readonly Model.Parameters.IParameter<double>? m_ke;
		private readonly Model.Parameters.IParameter<int>? m_kv;
		private readonly Model.Parameters.IParameter<int>? m_kpOut;
		private readonly Model.Parameters.IParameter<int>? m_kiOut;
		private readonly Model.Parameters.IParameter<int>? m_kpZero;
		private readonly Model.Parameters.IParameter<int>? m_kiZero;
		private readonly Model.Parameters.IParameter<int>? m_knv;
		private readonly Model.Parameters.IParameter<int>? m_kfv;
		private readonly Model.Parameters.IParameter<int>? m_kfa;
		private readonly Model.Parameters.IParameter<int>? m_kfj;
		private readonly Model.Parameters.IParameter<double>? m_trqBias;
		private readonly Model.Parameters.IParameter<int>? m_kip;
		private readonly Model.Parameters.IParameter<int>? m_kii;
		private readonly Model.Parameters.IParameter<double>? m_kr;
		private readonly Model.Parameters.IParameterBase? m_configTune;
		/// <summary>
		/// Field views with no public property; they are disposed in Dispose along with the public
		/// ones.
		/// </summary>
		private readonly Field.IFieldVM m_enableFineTuning;
		private readonly Field.IFieldVM m_configFileSource;

		private readonly Model.Nodes.INode m_node;

		/// <summary>
		/// ON and OFF serve both as the anti-hunt options and as the strings AntiHuntContent
		/// compares against.
		/// </summary>
		private const string ON = "ON";
		private const string OFF = "OFF";

		private const string ANTIHUNT_LABEL_NAME = "Anti-Hunt";
		private const string MTR_VEL_EST_LABEL_NAME = "Vel. Est. (Mtr)";
		
		#region Common
		/// <summary>
		/// The setup methods declare local constants named DEF_MON_SCALE_POSN and
		/// DEF_MON_SCALE_VEL, which hide these two inside those methods, so the values used there
		/// are the local ones.
		/// </summary>
		private const int DEF_VEL_STIM_AMPL = 750;
		private const int DEF_VEL_STIM_PER = 500;
		private const int DEF_POSN_STIM_AMPL = 30;
		private const int DEF_POSN_STIM_PER = 1000;
		private const double DEF_MON_SCALE_POSN = 2.6666666666666665;
		private const double DEF_MON_SCALE_VEL = 2.5;
		#endregion
		
		#region Keyboard Shortcuts
		/// <summary>
		/// Static Shift+F1, Shift+F2 and Shift+F3 gestures, in the order of the velocity, position
		/// and step response setup commands.
		/// </summary>
		public static KeyGesture SetupKVTuneGesture { get; } = new KeyGesture(Key.F1, ModifierKeys.Shift);
		public static KeyGesture SetupKPTuneGesture { get; } = new KeyGesture(Key.F2, ModifierKeys.Shift);
		public static KeyGesture SetupStepRespTuneGesture { get; } = new KeyGesture(Key.F3, ModifierKeys.Shift);
		#endregion
	}
}
