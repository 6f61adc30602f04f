/*
 * Binds a debug window to one node's auto tuner and scope. The constructor requires the node to
 * have both, builds view models for the tuned gains and monitor plot parameters, and wires
 * weak-event handlers for plot updates, tracking-gain changes and scope acquisition-mode changes.
 * Every command hands its tuner call to Task.Run, so the button press returns at once. Each plot
 * event replaces one of three ScopeDataEventArgs snapshots and raises change notifications for it
 * and its titles. Dispose unhooks these handlers and disposes the view models the constructor
 * created.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using DataAcquisition;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Controls.Scope;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.WeakEvents;


namespace Syraren.Applications.ClearView.ViewModel
{
	using ParamFactory = IParamVMFactory;
	using FieldFactory = IFieldVMFactory;

	/// <summary>
	/// View model for the auto tune debug window.
	/// </summary>
	public class AutoTuneDebugVM : ObservableObject, IRebindToActiveNode, IDisposable
	{
		/// <summary>
		/// The node's scope. Its acquisition mode backs AcquisitionMode and decides the tuner's
		/// UseOverSampling input.
		/// </summary>
		private readonly ISwScope m_scope;
		/// <summary>
		/// Watched through ValueChanged so that TrackingGainsDisabled, which inverts its ValueBool,
		/// is re-read by bindings.
		/// </summary>
		private readonly IFieldVM m_trackingGainsEnabled;
		/// <summary>
		/// Kept only for plot titles: its Units becomes every plot's x-axis title.
		/// </summary>
		private readonly IParameterVM m_monAmp;
		/// <summary>
		/// Kept only for plot titles: its Label becomes the title of all three plots.
		/// </summary>
		private readonly IParameterVM m_monVar;
		/// <summary>
		/// Guards Dispose so that a second call does nothing.
		/// </summary>
		private bool m_disposed;

		/// <summary>
		/// The constructor to use in xaml.
		/// </summary>
		public AutoTuneDebugVM()
			: this(ClearView.Instance.NetworkTree, ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, Field.FieldVMFactory.Instance)
		{
		}

		/// <summary>
		/// Scope data that can be bound to plot plugin
		/// </summary>
		public ScopeDataEventArgs ScopeData { get; private set; } = new(Array.Empty<LineSettings>(), new SciChart.Data.Model.DoubleRange());

		/// <summary>
		/// Scope data that can be bound to plot plugin
		/// </summary>
		public ScopeDataEventArgs FilteredScopeData { get; private set; } = new(Array.Empty<LineSettings>(), new SciChart.Data.Model.DoubleRange());

		/// <summary>
		/// Scope data that can be bound to plot plugin
		/// </summary>
		public ScopeDataEventArgs FftScopeData { get; private set; } = new(Array.Empty<LineSettings>(), new SciChart.Data.Model.DoubleRange());

		/// <summary>
		/// The constructor to use when unit testing.
		/// </summary>
		/// <exception cref="ArgumentNullException"> Thrown if a null node is attempted </exception>
		/// <exception cref="NotSupportedException"> Thrown if auto tuner is not supported or there is no scope.</exception>
		internal AutoTuneDebugVM(INetworkTree networkTree, INode node, ParamFactory paramFactory, FieldFactory fieldFactory)
		{
			// The node is checked before anything reads node.AutoTuner or node.Scope, which would
			// otherwise fail on a null reference.
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			Node = new NodeVM(networkTree, node);
			var autoTuner = node.AutoTuner;
			if (autoTuner == null)
			{
				throw new NotSupportedException("Window not supported if there is no AutoTuner");
			}
			// Assigned before any command lambda is built, because every lambda reads AutoTuner
			// when it runs.
			AutoTuner = autoTuner;

			var scope = node.Scope;
			if (scope == null)
			{
				throw new NotSupportedException("Window not supported if there is no scope.");
			}
			m_scope = scope;

			// Works as a toggle. In Running it pauses. In Idle, PauseRequested, Paused or
			// StopRequested it starts or resumes. The switch has no default, so any other state
			// does nothing. For example, pressing while Paused calls StartTuning, and pressing
			// again once Running calls PauseTuning.
			StartAutoTuneCommand = new RelayCommandWrapper(() => Task.Run(() =>
			{
				switch (AutoTuner.State)
				{
					case AutoTuneRunState.Running:
						// Pause autotuning
						AutoTuner.PauseTuning();
						break;
					case AutoTuneRunState.Idle:
					case AutoTuneRunState.Paused:
						// Start or Resume Autotuning
						AutoTuner.StartTuning();
						break;
				}
			}));
			// The StopTuning method group runs on a pool thread whatever the current state.
			StopAutoTuneCommand = new RelayCommandWrapper(() => Task.Run(AutoTuner.StopTuning));

			// This monitor has plenty of other things on it, but these are the ones relevant to autotuning
			var kpKvResult = paramFactory.TryCreate(node, ParameterKeys.Kp, ParamNameFormat.DisplayShort);
			// TryCreate returns a pair: Item1 reports success and Item2 is the view model. If the
			// first key fails, the second key is tried, and its Item2 is kept whether or not that
			// second attempt succeeded.
			var kpKvSuccess = kpKvResult.Item1;
			KpOut = kpKvResult.Item2;
			if (!kpKvSuccess)
			{
				kpKvResult = paramFactory.TryCreate(node, ParameterKeys.KpOut, ParamNameFormat.DisplayShort);
				KpOut = kpKvResult.Item2;
			}

			// Same fallback as for KpOut: the Pid1Ki key first, then the Kiu_SC key.
			var kiResult = paramFactory.TryCreate(node, ParameterKeys.Ki, ParamNameFormat.DisplayShort);
			var kiSuccess = kiResult.Item1;
			KiOut = kiResult.Item2;
			if (!kiSuccess)
			{
				kiResult = paramFactory.TryCreate(node, ParameterKeys.KiOut, ParamNameFormat.DisplayShort);
				KiOut = kiResult.Item2;
			}

			// These gains have no fallback key. Item1 is ignored and Item2 is stored as it is. Kv,
			// Kfv, Kfa and Kfj use the long display format with explicit labels; the rest use the
			// short format.
			Kv = paramFactory.TryCreate(node, ParameterKeys.Kv, ParamNameFormat.DisplayLong, null, "Velocity [Kv]").Item2;
			KpZero = paramFactory.TryCreate(node, ParameterKeys.KpZero, ParamNameFormat.DisplayShort).Item2;
			KiZero = paramFactory.TryCreate(node, ParameterKeys.KiZero, ParamNameFormat.DisplayShort).Item2;
			Knv = paramFactory.TryCreate(node, ParameterKeys.Knv, ParamNameFormat.DisplayShort).Item2;
			Kfv = paramFactory.TryCreate(node, ParameterKeys.Kfv, ParamNameFormat.DisplayLong, null, "Vel. FF [Kfv]").Item2;
			Kfa = paramFactory.TryCreate(node, ParameterKeys.Kfa, ParamNameFormat.DisplayLong, null, "Accel. FF [Kfa]").Item2;
			Kfj = paramFactory.TryCreate(node, ParameterKeys.Kfj, ParamNameFormat.DisplayLong, null, "Jerk FF [Kfj]").Item2;
			Kip = paramFactory.TryCreate(node, ParameterKeys.Kip, ParamNameFormat.DisplayShort).Item2;
			Kii = paramFactory.TryCreate(node, ParameterKeys.Kii, ParamNameFormat.DisplayShort).Item2;
			TrqBias = paramFactory.TryCreate(node, ParameterKeys.TorqueBias, ParamNameFormat.DisplayShort).Item2;
			// The monitor plot parameters are not exposed. They only feed the title properties
			// read after each plot update.
			m_monAmp = paramFactory.TryCreate(node, ParameterKeys.MonitorAmplitude, ParamNameFormat.DisplayLong).Item2;
			m_monVar = paramFactory.TryCreate(node, ParameterKeys.MonitorVariable, ParamNameFormat.DisplayLong).Item2;

			m_trackingGainsEnabled = fieldFactory.Create(node, ParameterKeys.ConfigTune, "TrackGains");
			// Removed again in Dispose before the field view model itself is disposed.
			m_trackingGainsEnabled.ValueChanged.AddHandler(TrackingGainsEnabled_ValueChanged);

			// Lets mode changes made outside this class reach the AcquisitionMode binding.
			m_scope.AcquisitionModeChanged.AddHandler(AcquisitionMode_Changed);

			// Sets every tune flag true and ForceFft false, then calls SaveTuning and only then
			// StartTuning. The flags must be written before both calls. Unlike the start command,
			// it does not look at the current state.
			FullTestCommand = new RelayCommandWrapper(() =>
			{
				Task.Run(() =>
				{
					AutoTuner.Inputs.TuneTrqBias = true;
					AutoTuner.Inputs.TuneKvKp = true;
					AutoTuner.Inputs.TuneKiKnv = true;
					AutoTuner.Inputs.TuneKfa = true;
					AutoTuner.Inputs.TuneKfv = true;
					AutoTuner.Inputs.TuneKfj = true;
					AutoTuner.Inputs.ForceFft = false;
					AutoTuner.Inputs.TuneResonanceStroke = true;
					AutoTuner.SaveTuning();
					AutoTuner.StartTuning();
				});
			});

			// Same sequence as the full test, but TuneKvKp is the only flag set true, so the run
			// covers only that step.
			KvKpTestCommand = new RelayCommandWrapper(() =>
			{
				Task.Run(() =>
				{
					AutoTuner.Inputs.TuneTrqBias = false;
					AutoTuner.Inputs.TuneKvKp = true;
					AutoTuner.Inputs.TuneKiKnv = false;
					AutoTuner.Inputs.TuneKfa = false;
					AutoTuner.Inputs.TuneKfv = false;
					AutoTuner.Inputs.TuneKfj = false;
					AutoTuner.Inputs.ForceFft = false;
					AutoTuner.Inputs.TuneResonanceStroke = false;
					AutoTuner.SaveTuning();
					AutoTuner.StartTuning();
				});
			});

			TestFftCommand = new RelayCommandWrapper(() =>
			{
				Task.Run(() =>
				{
					AutoTuner.TestFft();
				});
			});

			TuneTorqueCommand = new RelayCommandWrapper(() =>
			{
				Task.Run(() =>
				{
					AutoTuner.TorqueTune();
				});
			});

			ResonanceMoveCommand = new RelayCommandWrapper(() =>
			{
				Task.Run(() =>
				{
					// App.ShowMessageBox is passed as a delegate for the tuner to call while it
					// performs the move.
					AutoTuner.PerformResonMove(App.ShowMessageBox);
				});
			});

			// Each plot event replaces one whole snapshot; the handlers below never merge data.
			AutoTuner.UpdateScopeDataPlotEvent.AddHandler(UpdateScopeDataEvent_Handler);
			AutoTuner.UpdateFilteredScopeDataPlotEvent.AddHandler(UpdateFilteredScopeDataEvent_Handler);
			AutoTuner.UpdateFftScopeDataPlotEvent.AddHandler(UpdateFftScopeDataEvent_Handler);

			// This command passes -1 to AdjustTorqueGains; the decrease command below passes 1.
			IncreaseTorqueLoopCommand = new RelayCommandWrapper(() =>
			{
				Task.Run(() =>
				{
					AutoTuner.AdjustTorqueGains(-1);
				});
			});
			DecreaseTorqueLoopCommand = new RelayCommandWrapper(() =>
			{
				Task.Run(() =>
				{
					AutoTuner.AdjustTorqueGains(1);
				});
			});

			RollLogsCommand = new RelayCommandWrapper(() =>
			{
				Task.Run(() =>
				{
					AutoTuner.RollLogs();
				});
			});

			PrintWaitConditionsCommand = new RelayCommandWrapper(() =>
			{
				Task.Run(() =>
				{
					AutoTuner.PrintWaitConditions();
				});
			});

			ContinuouslyProcessScopeDataCommand = new RelayCommandWrapper(() =>
			{
				Task.Run(() =>
				{
					AutoTuner.ContinuouslyProcessScopeData();
				});
			});

			// Initial sync of the oversampling input. It is true only for
			// SingleChannelOversampled and false for every other mode. The AcquisitionMode
			// setter repeats this rule.
			AutoTuner.Inputs.UseOverSampling = m_scope.AcquisitionMode == AcqMode.SingleChannelOversampled;
		}

		/// <summary>
		/// List of allowed node types
		/// </summary>
		public IReadOnlyCollection<cliNodeIds> AllowedNodes =>
			new List<cliNodeIds> { cliNodeIds.NODEID_CS, cliNodeIds.NODEID_EC, cliNodeIds.NODEID_IP_NATIVE, cliNodeIds.NODEID_IP };

		/// <summary>
		/// Replaces ScopeData and then raises notifications for the data and both titles. The
		/// titles are computed from the monitor parameters on each read, so they must be refreshed
		/// together with the data.
		/// </summary>
		private void UpdateScopeDataEvent_Handler(object sender, ScopeDataEventArgs args)
		{
			ScopeData = args;
			OnPropertyChanged(nameof(ScopeData));
			OnPropertyChanged(nameof(ScopeDataTitle));
			OnPropertyChanged(nameof(ScopeDataXAxisTitle));
		}

		/// <summary>
		/// Computed on every read; all three plots share the same title sources.
		/// </summary>
		public string ScopeDataTitle => m_monVar.Label;

		public string ScopeDataXAxisTitle => m_monAmp.Units;

		/// <summary>
		/// Same pattern as the raw handler, applied to the filtered snapshot.
		/// </summary>
		private void UpdateFilteredScopeDataEvent_Handler(object sender, ScopeDataEventArgs args)
		{
			FilteredScopeData = args;
			OnPropertyChanged(nameof(FilteredScopeData));
			OnPropertyChanged(nameof(FilteredScopeDataTitle));
			OnPropertyChanged(nameof(FilteredScopeDataXAxisTitle));
		}

		public string FilteredScopeDataTitle => m_monVar.Label;

		public string FilteredScopeDataXAxisTitle => m_monAmp.Units;

		/// <summary>
		/// Same pattern again for the frequency snapshot.
		/// </summary>
		private void UpdateFftScopeDataEvent_Handler(object sender, ScopeDataEventArgs args)
		{
			FftScopeData = args;
			OnPropertyChanged(nameof(FftScopeData));
			OnPropertyChanged(nameof(FftScopeDataTitle));
			OnPropertyChanged(nameof(FftScopeDataXAxisTitle));
		}

		public string FftScopeDataTitle => m_monVar.Label;

		public string FftScopeDataXAxisTitle => m_monAmp.Units;

		/// <summary>
		/// The underlying auto tuner.
		/// </summary>
		public IAutoTuner AutoTuner { get; }

		/// <summary>
		/// The command to start the auto tuning process.
		/// </summary>
		public IRelayCommand StartAutoTuneCommand { get; }

		/// <summary>
		/// The command to stop the auto tuning process.
		/// </summary>
		public IRelayCommand StopAutoTuneCommand { get; }

		/// <summary>
		/// The command to start test all the tunings
		/// </summary>
		public IRelayCommand FullTestCommand { get; }

		/// <summary>
		/// The command to start test with only KV KP
		/// </summary>
		public IRelayCommand KvKpTestCommand { get; }

		/// <summary>
		/// The command to start test with only only Fft
		/// </summary>
		public IRelayCommand TestFftCommand { get; }

		/// <summary>
		/// The command to start test torque gains
		/// </summary>
		public IRelayCommand TuneTorqueCommand { get; }

		/// <summary>
		/// The command to start test resonance move
		/// </summary>
		public IRelayCommand ResonanceMoveCommand { get; }

		/// <summary>
		/// The junk command to tune kD by increasing the torque loop gains
		/// </summary>
		public IRelayCommand IncreaseTorqueLoopCommand { get; }

		/// <summary>
		/// The junk command to tune kD by decreasing the torque loop gains
		/// </summary>
		public IRelayCommand DecreaseTorqueLoopCommand { get; }

		/// <summary>
		/// Rolls all logs from the debug monitor.
		/// </summary>
		public IRelayCommand RollLogsCommand { get; }

		/// <summary>
		/// Prints all wait conditions from the debug monitor
		/// </summary>
		public IRelayCommand PrintWaitConditionsCommand { get; }
		/// <summary>
		/// Starts the tuner's continuous scope-data processing on a pool thread.
		/// </summary>
		public IRelayCommand ContinuouslyProcessScopeDataCommand { get; }
		/// <summary>
		/// Wraps the node for binding and is disposed in Dispose.
		/// </summary>
		public NodeVM Node { get; }

		/// <summary>
		/// Raised by the scope, so bound controls pick up a mode set from anywhere.
		/// </summary>
		private void AcquisitionMode_Changed(object sender, EventArgs e) =>
			OnPropertyChanged(nameof(AcquisitionMode));

		/// <summary>
		/// Reads and writes the scope directly, with no cached copy in this class.
		/// </summary>
		public AcqMode AcquisitionMode
		{
			get => m_scope.AcquisitionMode;
			set
			{
				// The scope is written first and then read back, so UseOverSampling follows the
				// mode the scope actually holds rather than the requested value.
				m_scope.AcquisitionMode = value;
				AutoTuner.Inputs.UseOverSampling = m_scope.AcquisitionMode == AcqMode.SingleChannelOversampled;
			}
		}

		/// <summary>
		/// KvKpValue output
		/// </summary>
		public IParameterVM Kv { get; }

		/// <summary>
		/// Sz out Param
		/// </summary>
		public IParameterVM KpOut { get; }

		/// <summary>
		/// Sz out Param
		/// </summary>
		public IParameterVM KpZero { get; }

		/// <summary>
		/// Sz out Param
		/// </summary>
		public IParameterVM KiOut { get; }

		/// <summary>
		/// Sz out Param
		/// </summary>
		public IParameterVM KiZero { get; }

		/// <summary>
		/// Knv Param
		/// </summary>
		public IParameterVM Knv { get; }

		/// <summary>
		/// Kfv Param
		/// </summary>
		public IParameterVM Kfv { get; }

		/// <summary>
		/// Kfa Param
		/// </summary>
		public IParameterVM Kfa { get; }

		/// <summary>
		/// Kfj Param
		/// </summary>
		public IParameterVM Kfj { get; }

		/// <summary>
		/// Kip Param
		/// </summary>
		public IParameterVM Kip { get; }

		/// <summary>
		/// Kii Param
		/// </summary>
		public IParameterVM Kii { get; }

		/// <summary>
		/// TrqBias Param
		/// </summary>
		public IParameterVM TrqBias { get; }

		/// <summary>
		/// True if tracking gains are disabled.
		/// </summary>
		public bool TrackingGainsDisabled => !m_trackingGainsEnabled.ValueBool;

		/// <summary>
		/// The field reports its enabled value; this handler turns that into a notification for the
		/// inverted property.
		/// </summary>
		private void TrackingGainsEnabled_ValueChanged(object sender, EventArgs e) =>
			OnPropertyChanged(nameof(TrackingGainsDisabled));

		/// <summary>
		/// Performs the actual dispose of the object
		/// </summary>
		/// <param name="disposing">True if managed objects are to be disposed, false otherwise.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Runs the cleanup once. Later calls skip it.
			if (!m_disposed)
			{
				// Managed cleanup runs only when called with true, which is what the public
				// Dispose passes.
				if (disposing)
				{
					// Unhooking first stops the scope from calling into this object once its view
					// models are disposed.
					m_scope.AcquisitionModeChanged.RemoveHandler(AcquisitionMode_Changed);
					Node.Dispose();
					Kv.Dispose();
					KpOut.Dispose();
					KpZero.Dispose();
					KiOut.Dispose();
					KiZero.Dispose();
					Knv.Dispose();
					Kfv.Dispose();
					Kfa.Dispose();
					Kfj.Dispose();
					Kip.Dispose();
					Kii.Dispose();
					TrqBias.Dispose();
					m_monAmp.Dispose();
					m_monVar.Dispose();
					// The plot handlers are removed so that later tuner events no longer replace
					// this object's snapshots.
					AutoTuner.UpdateScopeDataPlotEvent.RemoveHandler(UpdateScopeDataEvent_Handler);
					AutoTuner.UpdateFilteredScopeDataPlotEvent.RemoveHandler(UpdateFilteredScopeDataEvent_Handler);
					AutoTuner.UpdateFftScopeDataPlotEvent.RemoveHandler(UpdateFftScopeDataEvent_Handler);
					// The handler is removed before Dispose so the disposed field cannot raise
					// into this object.
					m_trackingGainsEnabled.ValueChanged.RemoveHandler(TrackingGainsEnabled_ValueChanged);
					m_trackingGainsEnabled.Dispose();
				}

				// Set even when disposing is false, so the guard also covers that path.
				m_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Standard dispose pattern: it stops a finalizer that a derived class might declare
			// from running the cleanup again.
			GC.SuppressFinalize(this);
		}
	}
}
