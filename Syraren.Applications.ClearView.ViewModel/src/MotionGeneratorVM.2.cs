/*
 * A view model that connects one node's motion generator to the UI and saves its motion settings
 * per motor. The constructor takes the MotionGenerator from the node's MoveNow command. It loads
 * or creates the saved settings for the node's motor and pushes them into the generator. It then
 * wraps the generator's parameters in parameter view models and subscribes to generator,
 * access-level, unit-style and expert-mode events. When the generator changes, the handlers raise
 * property notifications and, unless auto-tune is running, copy the new values into the shared
 * settings object. The selected motion type decides which parameter pair the view shows and which
 * motion types the dropdown lists. Dispose removes the handlers added in the constructor and
 * disposes the created view models.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Properties;
using Syraren.Applications.ClearView.ViewModel.Events;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Node.NodeCollection;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
	/// <summary>
	/// Bound to a single node for its whole life: the generator, settings object and parameter view
	/// models are all fixed in the constructor.
	/// </summary>
	public class MotionGeneratorVM : ObservableObject, IRebindToActiveNode
	{
		#region MotionTypesDictionaries
		// defines which motion types show in which modes, creates the list that the UX uses
		private IReadOnlyDictionary<MotionTypes, string> MotionTypesDefaultDictionary { get; } =
			new Dictionary<MotionTypes, string>
			{
				{MotionTypes.SingleMove, "Single Move"},
				{MotionTypes.BackAndForthMove, "Back And Forth Move"},
				{MotionTypes.RepeatingMove, "Repeating Move"},
			};

		/// <summary>
		/// Added to the dropdown list only in expert mode or tune mode, or when the current motion
		/// type is already one of these.
		/// </summary>
		private IReadOnlyDictionary<MotionTypes, string> MotionTypesExpertDictionary { get; } =
			new Dictionary<MotionTypes, string>
			{
				{MotionTypes.ConstantVelocityMove, "Constant Velocity Move"},
			};

		/// <summary>
		/// These are also the only keys of the amplitude and period dictionaries, so only these
		/// motion types show an amplitude and period instead of a distance and dwell.
		/// </summary>
		private IReadOnlyDictionary<MotionTypes, string> MotionTypesStimDictionary { get; } =
			new Dictionary<MotionTypes, string>
			{
				{MotionTypes.StimVelocity, "Velocity"},
				{MotionTypes.StimPosition, "Position"},
				{MotionTypes.StimTorque, "Torque"},
			};
		#endregion

		// Only use at initialization to get the ActiveNode
		public MotionGeneratorVM()
			: this(
				ClearView.Instance.NetworkTree.ActiveNode, ClearView.Instance.Settings, ParamVMFactory.Instance,
				FieldVMFactory.Instance, UnitDisplayStyleDefault.Selector)
		{
		}

		// Internal constructor for testing
		internal MotionGeneratorVM(INode node, PersistentAppSettings settings, IParamVMFactory paramFactory,
			IFieldVMFactory fieldFactory, IUnitDisplayStyleSelector styleSelector)
		{
			// The node is required, because everything below reads from it.
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			// The command must exist and be a MotionGenerator; otherwise construction stops here
			// with the command key's name as the message, before any handler has been attached.
			if (!(node.CommandShepherd.TryGetCommand<int>(CommandKeysEnum.MoveNow) is MotionGenerator mg))
			{
				throw new NullReferenceException(CommandKeysEnum.MoveNow.ToString());
			}

			m_motionGenerator = mg;

			// The command sends MoveNow with an int argument; the constant properties below offer
			// 0, 1 and -1 as values for it.
			MoveCommand = new NodeCommand<int>(Model.Events.EventCollection.Instance, node, CommandKeysEnum.MoveNow);

			// Initialize the dictionaries
			m_amplitudeDictionary = new Dictionary<MotionTypes, IParameterVM>();
			// These two maps are filled with the same three stim keys further down, so a lookup
			// that succeeds in one also succeeds in the other.
			m_periodDictionary = new Dictionary<MotionTypes, IParameterVM>();

			// Each persistence handler checks the tuner's state so that values written during an
			// auto-tune run are not saved as the user's settings.
			m_autoTuner = node.AutoTuner;

			// Gets the motion settings from the appsettings or creates a new one
			m_settings = GetMotionSettings(node, settings);

			// Applies the persisted motion settings to the motion generator.
			m_motionGenerator.InitializeMotionParams(m_settings);

			m_nodeAccessLevel = node.NodeAccessLevel;
			// A change in access level only re-raises HasFullAccess; nothing else depends on it.
			m_nodeAccessLevel.AccessLevelChanged.AddHandler(AccessLevelChanged);
			
			// TryCreate returns a pair, and only its second item, the view model, is kept.
			Velocity = paramFactory.TryCreate(node, m_motionGenerator.VelLimit, "Velocity").Item2;
			Acceleration = paramFactory.TryCreate(node, m_motionGenerator.AccelLimit, "Acceleration", null, "Mcnts/s²",
				"RPM/s").Item2;
			
			m_dwell = paramFactory.TryCreate(node, m_motionGenerator.Dwell, "Dwell").Item2;
			m_distance = paramFactory.TryCreate(node, m_motionGenerator.Distance, "Distance").Item2;

			// Distance and dwell are the starting pair; UpdateMotionType at the end of the
			// constructor picks the pair that matches the current type.
			m_selectedAmplitudeOrDistance = m_distance;
			m_selectedDwellOrPeriod = m_dwell;

			// Amplitude parameters
			m_posnAmplitude = paramFactory.TryCreate(node, m_motionGenerator.PosnAmplitude, "Amplitude").Item2;
			// All three amplitudes share the label "Amplitude" and all three periods share
			// "Period"; the dictionaries keep them apart by motion type.
			m_velAmplitude = paramFactory.TryCreate(node, m_motionGenerator.VelAmplitude, "Amplitude").Item2;
			m_trqAmplitude = paramFactory.TryCreate(node, m_motionGenerator.TrqAmplitude, "Amplitude").Item2;
			m_amplitudeDictionary[MotionTypes.StimPosition] = m_posnAmplitude;
			m_amplitudeDictionary[MotionTypes.StimVelocity] = m_velAmplitude;
			m_amplitudeDictionary[MotionTypes.StimTorque] = m_trqAmplitude;

			// Set the value of the amplitude parameter one time so that the motion settings can be persisted
			m_posnAmplitude.Value = m_posnAmplitude.Value;

			// Period parameters
			m_posnPeriod = paramFactory.TryCreate(node, m_motionGenerator.PosnPeriod, "Period").Item2;
			m_velPeriod = paramFactory.TryCreate(node, m_motionGenerator.VelPeriod, "Period").Item2;
			m_trqPeriod = paramFactory.TryCreate(node, m_motionGenerator.TrqPeriod, "Period").Item2;
			m_periodDictionary[MotionTypes.StimPosition] = m_posnPeriod;
			m_periodDictionary[MotionTypes.StimVelocity] = m_velPeriod;
			m_periodDictionary[MotionTypes.StimTorque] = m_trqPeriod;

			// MoveCmdComplete and m_statusInMotion below read the same parameter key under
			// different field names.
			MoveCmdComplete = fieldFactory.Create(node, (ParameterKeys) 181, "MoveCmdComplete");

			// The backing field is set directly because nothing is bound yet; UpdateMotionType
			// recomputes it through the property a few lines later.
			m_inRepeatingMode = SelectedMotionType != MotionTypes.SingleMove;

			m_styleSelector = styleSelector;
			m_styleSelector.StyleChanged.AddHandler(StyleSelector_StyleChanged);
			// The formats are applied once now and again on each style change.
			StyleSetup();

			// Event Handlers
			m_motionGenerator.MotionTypeChanged.AddHandler(UpdateMotionType);
			m_motionGenerator.MotionActiveChanged.AddHandler(UpdateMotionActiveIndicator);

			// Persist Motion parameters
			m_motionGenerator.VelLimit.ValueChanged.AddHandler(UpdateVelLimit);
			// The max-value event is routed to the same handler so ShowVelocityWarning is
			// recomputed when the limit moves, not only when the value does.
			m_motionGenerator.VelLimit.MaxValueChanged.AddHandler(UpdateVelLimit);
			m_motionGenerator.AccelLimit.ValueChanged.AddHandler(UpdateAccelLimit);
			m_motionGenerator.Distance.ValueChanged.AddHandler(UpdateDistance);
			m_motionGenerator.Dwell.ValueChanged.AddHandler(UpdateDwell);
			m_motionGenerator.MotionTypeWriteAccessChanged.AddHandler(UpdateMotionTypeWriteAccess);

			m_motionGenerator.VelAmplitude.ValueChanged.AddHandler(UpdateVelAmplitude);
			m_motionGenerator.VelPeriod.ValueChanged.AddHandler(UpdateVelPeriod);
			m_motionGenerator.PosnAmplitude.ValueChanged.AddHandler(UpdatePosnAmplitude);
			m_motionGenerator.PosnPeriod.ValueChanged.AddHandler(UpdatePosnPeriod);
			m_motionGenerator.TrqAmplitude.ValueChanged.AddHandler(UpdateTrqAmplitude);
			m_motionGenerator.TrqPeriod.ValueChanged.AddHandler(UpdateTrqPeriod);

			m_motionGenerator.SingleMoveDirChanged.AddHandler(SingleMoveDir_Changed);

			m_statusInMotion = fieldFactory.Create(node, (ParameterKeys) 181, "InMotion");
			// A change in the InMotion field refreshes the same indicators as the generator's
			// MotionActiveChanged event.
			m_statusInMotion.PropertyChanged += StatusInMotion_PropertyChanged;

			// Switching expert mode reuses UpdateMotionType so the dropdown list is rebuilt from
			// the new mode.
			RuntimeAppSettings.Instance.ExpertModeChanged.AddHandler(UpdateMotionType);

			// Initialize the display elements
			UpdateMotionType(this, EventArgs.Empty);
		}

		private void StatusInMotion_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateMotionActiveIndicator(sender, EventArgs.Empty);
		}

		#region Unit Styles

		private void StyleSelector_StyleChanged(object sender, EventArgs e)
		{
			StyleSetup();
		}

		private void StyleSetup()
		{
			// Called from the constructor and on every StyleChanged event, so both formats always
			// follow the selector's current style.
			var currentStyle = m_styleSelector.CurrentStyle;
			Acceleration.FormatString = UnitFormatting.AccelerationDecimalPlaces[currentStyle];
			Velocity.FormatString = UnitFormatting.VelocityDecimalPlaces[currentStyle];
		}

		#endregion

		/// <summary>
		/// Gets the persisted motion settings of the node's motor, creating them when they are missing.
		/// Throws an exception if the node lacks the required parameters.
		/// </summary>
		private PersistedMotionSettings GetMotionSettings(INode node, PersistentAppSettings settings)
		{
			// Both lookups must succeed; if either fails, construction stops with this exception
			// and the generator is never initialised.
			if (!node.TryGetParam((ParameterKeys) 40, out IParameter<double> mm)
			    || !node.TryGetParam(ParamKeys.Node, out IParameter<int> nd))
			{
				throw new ArgumentNullException(string.Format("Node must have both {0} && {1} parameters!",
					ParamKeys.MotorModel.ToString(), ParamKeys.Node.ToString()));
			}

			// Settings are stored in a two-level map: first by the node's key, then by the motor's
			// serial number. Missing levels are created. For example, if the key exists but serial
			// 1234 does not, only the inner entry for 1234 is added and other motors under that
			// key are kept. The handlers later write into the returned settings.
			if (node.GetKeyAndSerialNumber(out var key, out var serial))
			{
				var motorSerialNum = serial.Value;
				if (!settings.MotorSpecificSettings.ContainsKey(key))
				{
					settings.MotorSpecificSettings[key] =
						new Dictionary<int, MotorSpecificSettings>
						{
							{
								motorSerialNum,
								new MotorSpecificSettings()
							}
						};
				}
				else if (!settings.MotorSpecificSettings[key].ContainsKey(motorSerialNum))
				{
					settings.MotorSpecificSettings[key][motorSerialNum] = new MotorSpecificSettings();
				}

				return settings.MotorSpecificSettings[key][motorSerialNum].MotionSettings;
			}

			// Without a key and serial, a fresh settings object is returned and not stored in the
			// app settings, so the handlers' writes are not kept there.
			return new PersistedMotionSettings();
		}

		private void AccessLevelChanged(object s, EventArgs e)
		{
			OnPropertyChanged(nameof(HasFullAccess));
		}

		/// <summary>
		/// This relies on the enum's order: FullAccess and any level above it count as full access.
		/// </summary>
		public bool HasFullAccess => m_nodeAccessLevel.Current >= EAccessLevel.FullAccess;

		private bool m_inRepeatingMode;

		private readonly MotionGenerator m_motionGenerator;
		private readonly PersistedMotionSettings m_settings;

		//Styling
		private readonly IUnitDisplayStyleSelector m_styleSelector;

		//for AccessLevelChanged
		private readonly INodeAccessLevel m_nodeAccessLevel;

		private readonly IAutoTuner m_autoTuner;

		/// <summary>
		/// Constant command arguments for the view: 0, 1 and -1.
		/// </summary>
		public int StopOrToggleParam => 0;

		public int PositiveParam => 1;

		public int NegativeParam => -1;

		//changes the moveNow command to a repeating move   
		public bool InRepeatingMode
		{
			get => m_inRepeatingMode;
			private set => SetProperty(ref m_inRepeatingMode, value);
		}

		/// <summary>
		/// These pass-through properties have no backing fields; they stay current only because the
		/// matching handlers raise their names.
		/// </summary>
		public bool MotionTypeWriteAccess => m_motionGenerator.MotionTypeWriteAccess;

		public bool NoMotionActive => !m_motionGenerator.MotionActive;

		public bool MoveIndicatorState => m_motionGenerator.MotionActive;
		public IRelayCommand<int> MoveCommand { get; }

		public IParameterVM Velocity { get; }

		public IParameterVM Acceleration { get; }

		public bool SingleMoveDir => m_motionGenerator.SingleMoveDir;

		public IFieldVM MoveCmdComplete { get; }

		// This is the EffEncDens parameter (IU Density) from the motion generator.
		internal IParameter<int> EffEncDens => m_motionGenerator.EffEncDens;

		private readonly IDictionary<MotionTypes, IParameterVM> m_amplitudeDictionary;
		private readonly IDictionary<MotionTypes, IParameterVM> m_periodDictionary;

		private IParameterVM m_selectedAmplitudeOrDistance;

		public IParameterVM SelectedAmplitudeOrDistance
		{
			get => m_selectedAmplitudeOrDistance;
			private set => SetProperty(ref m_selectedAmplitudeOrDistance, value);
		}

		private IParameterVM m_selectedDwellOrPeriod;

		public IParameterVM SelectedDwellOrPeriod
		{
			get => m_selectedDwellOrPeriod;
			private set => SetProperty(ref m_selectedDwellOrPeriod, value);
		}

		private readonly IParameterVM m_dwell;
		private readonly IParameterVM m_distance;

		private readonly IParameterVM m_velAmplitude;
		private readonly IParameterVM m_velPeriod;

		private readonly IParameterVM m_posnAmplitude;
		private readonly IParameterVM m_posnPeriod;

		private readonly IParameterVM m_trqAmplitude;
		private readonly IParameterVM m_trqPeriod;

		private readonly IFieldVM m_statusInMotion;

		/// <summary>
		/// The setter raises no notification itself; the generator's MotionTypeChanged event
		/// reaches UpdateMotionType, which raises this property and updates the dependent state.
		/// </summary>
		public MotionTypes SelectedMotionType
		{
			get => m_motionGenerator.MotionType;
			set => m_motionGenerator.MotionType = value;
		}

		private bool m_tuneMode;

		internal bool TuneMode
		{
			get => m_tuneMode;
			set
			{
				// The dropdown is re-raised only when the value really changes, because
				// SetProperty returns false for an equal value.
				if (SetProperty(ref m_tuneMode, value))
				{
					OnPropertyChanged(nameof(MotionTypesDictionary));
				}
			}
		}

		//Sets the contents of the motion dropdown based on the trigger
		public IDictionary<MotionTypes, string> MotionTypesDictionary =>
			TuneMode ? MotionTypesTuneDictionary : MotionTypesSourceDictionary;

		//Always should have at least the Motion source dictionary, simple observable even with tune or not
		private IDictionary<MotionTypes, string> MotionTypesSourceDictionary
		{
			// Rebuilt on every read from the default entries. Example with expert mode off and
			// StimTorque selected: the three default entries plus "Torque". With expert mode on
			// and StimVelocity selected: four entries plus "Velocity", five in all.
			get
			{
				IDictionary<MotionTypes, string> dictionary =
					new Dictionary<MotionTypes, string>(MotionTypesDefaultDictionary);
				if (RuntimeAppSettings.Instance.ExpertMode)
				{
					foreach (var expertDictItem in MotionTypesExpertDictionary)
					{
						dictionary.Add(expertDictItem);
					}
				}
				// Shows the constant velocity option and current motion type if the user started Clear View without expert mode but with a constant velocity move enabled.
				else if (!dictionary.ContainsKey(SelectedMotionType)
				         && MotionTypesExpertDictionary.ContainsKey(SelectedMotionType))
				{
					dictionary.Add(new KeyValuePair<MotionTypes, string>(SelectedMotionType,
						MotionTypesExpertDictionary[SelectedMotionType]));
				}

				// This check runs after the expert branch, so a selected stim type is listed
				// whether or not expert mode is on.
				if (!dictionary.ContainsKey(SelectedMotionType)
				    && MotionTypesStimDictionary.ContainsKey(SelectedMotionType))
				{
					dictionary.Add(new KeyValuePair<MotionTypes, string>(SelectedMotionType,
						MotionTypesStimDictionary[SelectedMotionType]));
				}

				return dictionary;
			}
		}


		//Used when tune is active, shows everything that could be tune mode related
		private IDictionary<MotionTypes, string> MotionTypesTuneDictionary
		{
			// Lists all seven types. The Add calls cannot hit duplicate keys because the default,
			// expert and stim dictionaries share no key.
			get
			{
				IDictionary<MotionTypes, string> dictionary =
					new Dictionary<MotionTypes, string>(MotionTypesDefaultDictionary);
				foreach (var expertDictItem in MotionTypesExpertDictionary)
				{
					dictionary.Add(expertDictItem);
				}

				foreach (var stimDictItem in MotionTypesStimDictionary)
				{
					dictionary.Add(stimDictItem);
				}

				return dictionary;
			}
		}

		//Event Handlers


		private void UpdateMotionType(object sender, EventArgs eventArgs)
		{
			// The list is raised before the selection so the view has the matching entries when it
			// reselects.
			OnPropertyChanged(nameof(MotionTypesDictionary));
			OnPropertyChanged(nameof(SelectedMotionType));

			// During an auto-tune run the generator's type may change, but that change is not
			// saved.
			if (m_autoTuner.State != AutoTuneRunState.Running)
			{
				m_settings.MotionGenType = SelectedMotionType;
			}

			InRepeatingMode = SelectedMotionType != MotionTypes.SingleMove;

			// In case a constant velocity move was set without a selectedAmplitudeOrDistance value
			if (!m_amplitudeDictionary.ContainsKey(m_motionGenerator.MotionType))
			{
				// Types without an amplitude entry, such as SingleMove or ConstantVelocityMove,
				// show distance and dwell. The three stim types show their own amplitude and
				// period instead.
				SelectedAmplitudeOrDistance = m_distance;
				SelectedDwellOrPeriod = m_dwell;
			}
			else
			{
				SelectedAmplitudeOrDistance = m_amplitudeDictionary[m_motionGenerator.MotionType];
				SelectedDwellOrPeriod = m_periodDictionary[m_motionGenerator.MotionType];
			}
		}

		private void UpdateMotionActiveIndicator(object sender, EventArgs eventArgs)
		{
			OnPropertyChanged(nameof(MoveIndicatorState));
			OnPropertyChanged(nameof(NoMotionActive));
		}

		private void UpdateVelLimit(object sender, EventArgs eventArgs)
		{
			// The same gate as in the other persistence handlers: values are copied into the
			// settings only when the tuner is not running.
			if (m_autoTuner.State != AutoTuneRunState.Running)
			{
				m_settings.MotionGenProfiledVelocity = m_motionGenerator.VelLimit.Value;
			}

			OnPropertyChanged(nameof(ShowVelocityWarning));
		}

		/// <summary>
		/// True when the value is within one unit of the maximum. For example, with a maximum of
		/// 4000, a value of 3999 gives true and 3998.5 gives false.
		/// </summary>
		public bool ShowVelocityWarning => m_motionGenerator.VelLimit.Value >= m_motionGenerator.VelLimit.MaxValue - 1;

		private void UpdateAccelLimit(object sender, EventArgs eventArgs)
		{
			if (m_autoTuner.State != AutoTuneRunState.Running)
			{
				m_settings.MotionGenProfiledAcceleration = m_motionGenerator.AccelLimit.Value;
			}
		}

		private void UpdateDistance(object sender, EventArgs eventArgs)
		{
			if (m_autoTuner.State != AutoTuneRunState.Running)
			{
				m_settings.MotionGenProfiledDistance = m_motionGenerator.Distance.Value;
			}
		}

		private void UpdateDwell(object sender, EventArgs eventArgs)
		{
			if (m_autoTuner.State != AutoTuneRunState.Running)
			{
				m_settings.MotionGenDwell = m_motionGenerator.Dwell.Value;
			}
		}

		private void UpdateMotionTypeWriteAccess(object sender, EventArgs eventArgs)
		{
			OnPropertyChanged(nameof(MotionTypeWriteAccess));
		}

		/// <summary>
		/// Each of the six amplitude and period handlers follows one pattern: copy the generator's
		/// current value into the matching settings field unless auto-tune is running.
		/// </summary>
		private void UpdateVelAmplitude(object sender, EventArgs eventArgs)
		{
			if (m_autoTuner.State != AutoTuneRunState.Running)
			{
				m_settings.VelAmplitude = m_motionGenerator.VelAmplitude.Value;
			}
		}

		private void UpdateVelPeriod(object sender, EventArgs eventArgs)
		{
			if (m_autoTuner.State != AutoTuneRunState.Running)
			{
				m_settings.VelPeriod = m_motionGenerator.VelPeriod.Value;
			}
		}

		private void UpdatePosnAmplitude(object sender, EventArgs eventArgs)
		{
			if (m_autoTuner.State != AutoTuneRunState.Running)
			{
				m_settings.PosnAmplitude = m_motionGenerator.PosnAmplitude.Value;
			}
		}

		private void UpdatePosnPeriod(object sender, EventArgs eventArgs)
		{
			if (m_autoTuner.State != AutoTuneRunState.Running)
			{
				m_settings.PosnPeriod = m_motionGenerator.PosnPeriod.Value;
			}
		}

		private void UpdateTrqAmplitude(object sender, EventArgs eventArgs)
		{
			if (m_autoTuner.State != AutoTuneRunState.Running)
			{
				m_settings.TrqAmplitude = m_motionGenerator.TrqAmplitude.Value;
			}
		}

		private void UpdateTrqPeriod(object sender, EventArgs eventArgs)
		{
			if (m_autoTuner.State != AutoTuneRunState.Running)
			{
				m_settings.TrqPeriod = m_motionGenerator.TrqPeriod.Value;
			}
		}

		private void SingleMoveDir_Changed(object sender, EventArgs args)
		{
			OnPropertyChanged(nameof(SingleMoveDir));
		}

		/// <summary>
		/// Uses the StimState and StimType to determine the difference in order to turn off the stim state using the proper criteria for the specific Stim type so that the next move will occur instead of stopping and spinning in place.
		/// </summary>
		public void UpdateAndSetStimOff(MotionTypes motionType, double amplitude, double period)
		{
			//Made sure that the controls were bound to the motiongen settings due to tuning
			switch (motionType)
			{
				// Only the velocity and position cases write values. For StimTorque or any other
				// type no values are sent, but the stim state is still turned off and the type
				// assigned.
				case MotionTypes.StimVelocity:
					m_motionGenerator.VelAmplitude.ValueSetRequest(amplitude);
					m_motionGenerator.VelPeriod.ValueSetRequest(period);
					break;
				case MotionTypes.StimPosition:
					// The position amplitude is cast to int, which truncates toward zero: for
					// example, 12.7 becomes 12.
					m_motionGenerator.PosnAmplitude.ValueSetRequest((int) amplitude);
					m_motionGenerator.PosnPeriod.ValueSetRequest(period);
					break;
			}

			// Necessary step to ensure that the stim command will not cause the motor to spin in place instead of stopping.
			m_motionGenerator.SetStimStateOff();
			// The type is assigned only after the values have been requested and the stim state
			// turned off.
			m_motionGenerator.MotionType = motionType;
		}

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			// Makes repeated Dispose calls return without removing handlers or disposing view
			// models a second time.
			if (IsDisposed)
				return;

			base.Dispose(disposing);

			if (disposing)
			{
				// Each handler subscribed in the constructor is removed here, so later events from
				// the generator, the settings or the selector no longer call into this object.
				m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(AccessLevelChanged);
				m_styleSelector.StyleChanged.RemoveHandler(StyleSelector_StyleChanged);

				m_motionGenerator.MotionTypeChanged.RemoveHandler(UpdateMotionType);
				m_motionGenerator.MotionActiveChanged.RemoveHandler(UpdateMotionActiveIndicator);

				m_motionGenerator.VelLimit.ValueChanged.RemoveHandler(UpdateVelLimit);
				m_motionGenerator.VelLimit.MaxValueChanged.RemoveHandler(UpdateVelLimit);
				m_motionGenerator.AccelLimit.ValueChanged.RemoveHandler(UpdateAccelLimit);
				m_motionGenerator.Distance.ValueChanged.RemoveHandler(UpdateDistance);
				m_motionGenerator.Dwell.ValueChanged.RemoveHandler(UpdateDwell);
				m_motionGenerator.MotionTypeWriteAccessChanged.RemoveHandler(UpdateMotionTypeWriteAccess);


				m_motionGenerator.VelAmplitude.ValueChanged.RemoveHandler(UpdateVelAmplitude);
				m_motionGenerator.VelPeriod.ValueChanged.RemoveHandler(UpdateVelPeriod);
				m_motionGenerator.PosnAmplitude.ValueChanged.RemoveHandler(UpdatePosnAmplitude);
				m_motionGenerator.PosnPeriod.ValueChanged.RemoveHandler(UpdatePosnPeriod);
				m_motionGenerator.TrqAmplitude.ValueChanged.RemoveHandler(UpdateTrqAmplitude);
				m_motionGenerator.TrqPeriod.ValueChanged.RemoveHandler(UpdateTrqPeriod);

				m_motionGenerator.SingleMoveDirChanged.RemoveHandler(SingleMoveDir_Changed);

				m_statusInMotion.PropertyChanged -= StatusInMotion_PropertyChanged;

				RuntimeAppSettings.Instance.ExpertModeChanged.RemoveHandler(UpdateMotionType);

				// The dictionary values are the stim amplitude and period view models created in
				// the constructor.
				foreach (var paramVm in m_amplitudeDictionary.Values)
				{
					paramVm.Dispose();
				}

				foreach (var paramVm in m_periodDictionary.Values)
				{
					paramVm.Dispose();
				}

				m_selectedAmplitudeOrDistance.Dispose();
				m_selectedDwellOrPeriod.Dispose();

				// These need to be disposed because created by the settings not by the control property.
				m_dwell.Dispose();
				m_distance.Dispose();
				m_velAmplitude.Dispose();
				m_velPeriod.Dispose();
				m_posnAmplitude.Dispose();
				m_posnPeriod.Dispose();
				m_trqAmplitude.Dispose();
				m_trqPeriod.Dispose();

				// The velocity and acceleration view models, the two field view models and the
				// command were all created in the constructor and are disposed here with the rest.
				Velocity.Dispose();
				Acceleration.Dispose();

				MoveCmdComplete.Dispose();
				m_statusInMotion.Dispose();

				((IDisposable) MoveCommand).Dispose();
			}
		}

		#endregion
	}
}
