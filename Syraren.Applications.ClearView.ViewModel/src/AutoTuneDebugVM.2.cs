/*
 * A debug view model for the active node's auto-tuner. It builds parameter view models for the
 * tuning gains and a field view model for the gain-tracking flag. Each tuner action is wrapped in
 * a command that runs on a thread-pool task. The tuner's three scope-data events are republished
 * as bindable properties. The commands and the AcquisitionMode setter share the node's scope and
 * the tuner's Inputs. Dispose removes every handler the constructor adds, then disposes the
 * commands and the child view models.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Windows;
using SciChart.Data.Model;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Controls.Scope;
using Syraren.Utilities.MvvmToolKit;
using DataAcquisition;
using System.IO;
using Syraren.Utilities.Numerics;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Takes its node, tuner and scope once at construction and never rebinds them afterwards.
    /// </summary>
    public class AutoTuneDebugVM : ObservableObject, IRebindToActiveNode
    {
        /// <summary>
        /// Contructs a new <see cref="AutoTuneDebugVM"/>.
        /// </summary>
        public AutoTuneDebugVM()
        : this(
            ClearView.Instance.NetworkTree,
            ClearView.Instance.NetworkTree.ActiveNode,
            ParamVMFactory.Instance,
            Field.FieldVMFactory.Instance)
        {
            // nop
        }

        /// <summary>
        /// The node's scope, kept so the AcquisitionMode property and Dispose can reach it after
        /// construction.
        /// </summary>
        private readonly ISwScope m_scope;
        /// <summary>
        /// Starts as an empty plot with no lines and a default range, so bindings have a non-null
        /// value before the tuner first raises its event; the two properties below start the same
        /// way.
        /// </summary>
        public ScopeDataEventArgs ScopeData { get; private set; } = new ScopeDataEventArgs(new LineSettings[0], new DoubleRange(), null);
        public ScopeDataEventArgs FilteredScopeData { get; private set; } = new ScopeDataEventArgs(new LineSettings[0], new DoubleRange(), null);
        public ScopeDataEventArgs FftScopeData { get; private set; } = new ScopeDataEventArgs(new LineSettings[0], new DoubleRange(), null);
        internal AutoTuneDebugVM(
            INetworkTree networkTree,
            INode node,
            IParamVMFactory paramFactory,
            IFieldVMFactory fieldFactory)
        {
            // The node is dereferenced straight away for its tuner and scope, so a null node is
            // rejected here. Through the parameterless constructor, this happens whenever the
            // network tree has no active node.
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            Node = new NodeVM(networkTree, node);

            AutoTuner = node.AutoTuner;

            // Acts as a start/pause toggle. While the tuner is Running, it pauses the tuner. From
            // Idle, Complete, Failed or Cancelled, it starts tuning. Any other state falls through
            // the switch and the command does nothing.
            StartAutoTuneCommand = new RelayCommand(() => 
            {
                // Task.Run keeps the tuner call off the calling thread, so the command returns at
                // once; every command below follows this pattern.
                Task.Run(() => 
                {
                    switch (AutoTuner.State)
                    {
                        case AutoTuneRunState.Running :
                            AutoTuner.PauseTuning();
                            return;
                        case AutoTuneRunState.Idle :
                        case AutoTuneRunState.Complete:
                        case AutoTuneRunState.Failed:
                        case AutoTuneRunState.Cancelled:
                            AutoTuner.StartTuning();
                            return;
                    }
                });
            });

            StopAutoTuneCommand = new RelayCommand(() =>
            {
                Task.Run(() =>
                {
                    AutoTuner.StopTuning();
                });
            });

            (bool aResult, IParameterVM aParam) = paramFactory.TryCreate(node, ParameterKeys.ParamIdTuningKpOut, ParamNameFormatEnum.Short);
            // The first parameter key is tried, and if the factory reports failure the second key
            // is tried. Only the first attempt's success flag is checked; whatever the second
            // attempt returns is stored, whether it succeeded or not.
            KpOut = aParam;
            if (!aResult)
            {
                (_, KpOut) = paramFactory.TryCreate(node, ParameterKeys.ParamIdTuningKpRs, ParamNameFormatEnum.Short);
            }

            (bool bResult, IParameterVM bParam) = paramFactory.TryCreate(node, ParameterKeys.ParamIdTuningKiOut, ParamNameFormatEnum.Short);
            // Same fallback as KpOut, using the KiRs key when the KiOut key can't be created.
            KiOut = bParam;
            if (!bResult)
            {
                (_, KiOut) = paramFactory.TryCreate(node, ParameterKeys.ParamIdTuningKiRs, ParamNameFormatEnum.Short);
            }

            (_, Kv) = paramFactory.TryCreate(node, ParameterKeys.ParamIdTuningKv, ParamNameFormatEnum.Long, label: "Velocity [Kv]");
            (_, KpZero) = paramFactory.TryCreate(node, ParameterKeys.ParamIdTuningKpZero, ParamNameFormatEnum.Short);
            (_, KiZero) = paramFactory.TryCreate(node, ParameterKeys.ParamIdTuningKiZero, ParamNameFormatEnum.Short);
            (_, Knv) = paramFactory.TryCreate(node, ParameterKeys.ParamIdTuningKnv, ParamNameFormatEnum.Short);
            (_, Kfv) = paramFactory.TryCreate(node, ParameterKeys.ParamIdTuningKfv, ParamNameFormatEnum.Long, label: "Vel. FF [Kfv]");
            (_, Kfa) = paramFactory.TryCreate(node, ParameterKeys.ParamIdTuningKfa, ParamNameFormatEnum.Long, label: "Accel. FF [Kfa]");
            (_, Kfj) = paramFactory.TryCreate(node, ParameterKeys.ParamIdTuningKfj, ParamNameFormatEnum.Long, label: "Jerk FF [Kfj]");
            (_, Kip) = paramFactory.TryCreate(node, ParameterKeys.ParamIdTuningCurrentP, ParamNameFormatEnum.Short);
            (_, Kii) = paramFactory.TryCreate(node, ParameterKeys.ParamIdTuningCurrentI, ParamNameFormatEnum.Short);
            (_, TrqBias) = paramFactory.TryCreate(node, ParameterKeys.ParamIdTuningCurrentBiasPU, ParamNameFormatEnum.Short);

            (_, MonAmp) = paramFactory.TryCreate(node, ParameterKeys.ParamIdTuningMonAmp, ParamNameFormatEnum.Long);
            (_, MonVar) = paramFactory.TryCreate(node, ParameterKeys.ParamIdTuningMonVar, ParamNameFormatEnum.Long);

            // Watches the tuning config's TrackGains field; its changes drive the
            // TrackingGainsDisabled property.
            m_trackingGainsEnabled = fieldFactory.Create(node, ParameterKeys.ParamIdTuningConfig, "TrackGains");
            m_trackingGainsEnabled.ValueChanged.AddHandler(TrackingGainsEnabled_ValueChanged);

            // Relays scope mode changes so the view re-reads AcquisitionMode.
            m_scope = node.Scope;
            m_scope.AcquisitionModeChanged.AddHandler(AcquisitionMode_Changed);

            // Runs every tuning stage: all Tune flags are set true and ForceFft false. The inputs
            // are written before SaveTuning and StartTuning, so the run starts with this
            // selection.
            FullTestCommand = new RelayCommand(() =>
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

            // Runs only the Kv/Kp stage: every other Tune flag and ForceFft is cleared before
            // saving and starting.
            KvKpTestCommand = new RelayCommand(() =>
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

            TestFftCommand = new RelayCommand(() =>
            {
                Task.Run(() =>
                {
                    AutoTuner.TestFft();
                });
            });

            TuneTorqueCommand = new RelayCommand(() =>
            {
                Task.Run(() => 
                {
                    AutoTuner.TorqueTune();
                });
            });

            ResonanceMoveCommand = new RelayCommand(() =>
            {
                Task.Run(() =>
                {
                    // Passes the application's message-box routine as a callback, so the move can
                    // show messages to the user.
                    AutoTuner.PerformResonMove(App.ShowMessageBox);
                });
            });

            // These three subscriptions feed ScopeData, FilteredScopeData and FftScopeData;
            // Dispose removes them.
            AutoTuner.UpdateScopeDataPlotEvent.AddHandler(UpdateScopeDataEvent_Handler);
            AutoTuner.UpdateFilteredScopeDataPlotEvent.AddHandler(UpdateFilteredScopeDataEvent_Handler);
            AutoTuner.UpdateFftScopeDataPlotEvent.AddHandler(UpdateFftScopeDataEvent_Handler);


            IncreaseTorqueLoopCommand = new RelayCommand(() =>
            {
                Task.Run(() =>
                {
                    // The step sign runs opposite to the command name: Increase passes -1 and
                    // Decrease passes +1, so AdjustTorqueGains decides what each sign means.
                    AutoTuner.AdjustTorqueGains(-1);
                });
            });

            DecreaseTorqueLoopCommand = new RelayCommand(() =>
            {
                Task.Run(() =>
                {
                    AutoTuner.AdjustTorqueGains(1);
                });
            });

            RollLogsCommand = new RelayCommand(() =>
            {
                Task.Run(() =>
                {
                    AutoTuner.RollLogs();
                });
            });

            PrintWaitConditionsCommand = new RelayCommand(() =>
            {
                Task.Run(() =>
                {
                    AutoTuner.PrintWaitConditions();
                });
            });

            ContinuouslyProcessScopeDataCommand = new RelayCommand(() =>
            {
                Task.Run(() =>
                {
                    AutoTuner.ContinuouslyProcessScopeData();
                });
            });

            // Assigning the property to itself runs the setter once. This writes the scope's
            // current mode back to the scope and sets UseOverSampling to match it before any user
            // change.
            AcquisitionMode = AcquisitionMode;
        }

        /// <summary>
        /// Stores the tuner's latest data and raises the change notification so the bound plot
        /// redraws. The two handlers below do the same for the filtered and FFT plots.
        /// </summary>
        private void UpdateScopeDataEvent_Handler(object sender, ScopeDataEventArgs args)
        {
            ScopeData = args;
            OnPropertyChanged("ScopeData");
        }

        private void UpdateFilteredScopeDataEvent_Handler(object sender, ScopeDataEventArgs args)
        {
            FilteredScopeData = args;
            OnPropertyChanged("FilteredScopeData");
        }

        private void UpdateFftScopeDataEvent_Handler(object sender, ScopeDataEventArgs args)
        {
            FftScopeData = args;
            OnPropertyChanged("FftScopeData");
        }



        public IAutoTuner AutoTuner { get; }
        public IRelayCommand StartAutoTuneCommand { get; }
        public IRelayCommand StopAutoTuneCommand { get; }
        public IRelayCommand FullTestCommand { get; }
        public IRelayCommand KvKpTestCommand { get; }
        public IRelayCommand TestFftCommand { get; }
        public IRelayCommand TuneTorqueCommand { get; }
        public IRelayCommand ResonanceMoveCommand { get; }
        public IRelayCommand IncreaseTorqueLoopCommand { get; }
        public IRelayCommand DecreaseTorqueLoopCommand { get; }
        public IRelayCommand RollLogsCommand { get; }
        public IRelayCommand PrintWaitConditionsCommand { get; }
        public IRelayCommand ContinuouslyProcessScopeDataCommand { get; }

        /// <summary>
        /// Current active node VM.
        /// </summary>
        public NodeVM Node { get; }
        /// <summary>
        /// Carries no value; the getter reads the mode back from the scope.
        /// </summary>
        private void AcquisitionMode_Changed(object sender, EventArgs e) 
        {
            OnPropertyChanged("AcquisitionMode");
        }

        /// <summary>
        /// Gets or sets the scope acquisition mode.
        /// </summary>
        public AcqMode AcquisitionMode
        {
            get
            {
                return m_scope.AcquisitionMode;
            }
            // UseOverSampling is computed from the mode the scope holds after the write, not from
            // the incoming value. For example, setting fullOversample makes it true, and any other
            // mode makes it false.
            set
            {
                m_scope.AcquisitionMode = value;
                AutoTuner.Inputs.UseOverSampling = (m_scope.AcquisitionMode == AcqMode.fullOversample);
            }
        }

        /// <summary>
        /// Velocity [Kv]
        /// </summary>
        public IParameterVM Kv { get; }
        public IParameterVM KpOut { get; }
        public IParameterVM KpZero { get; }
        public IParameterVM KiOut { get; }
        public IParameterVM KiZero { get; }
        public IParameterVM Knv { get; }
        public IParameterVM Kfv { get; }
        public IParameterVM Kfa { get; }
        public IParameterVM Kfj { get; }
        public IParameterVM Kip { get; }
        public IParameterVM Kii { get; }
        public IParameterVM TrqBias { get; }
        public IParameterVM MonAmp { get; }
        public IParameterVM MonVar { get; }

        /// <summary>
        /// Field view model for the tuning config's TrackGains flag; owned and disposed here.
        /// </summary>
        private readonly IFieldVM m_trackingGainsEnabled;
        /// <summary>
        /// Inverts the field's bool: a ValueBool of true gives false, and false gives true.
        /// </summary>
        public bool TrackingGainsDisabled
        {
            get
            {
                return !(m_trackingGainsEnabled.ValueBool);
            }
        }
        /// <summary>
        /// Raises the change for the derived property, because the field itself isn't bound
        /// directly.
        /// </summary>
        private void TrackingGainsEnabled_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(TrackingGainsDisabled));
        }

        /// <summary>
        /// From <see cref="IDisposable"/>.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // A second Dispose call returns here without releasing anything twice.
            if (IsDisposed)
                return;

            base.Dispose(disposing);
            if (disposing)
            {
                // Detaches from the scope so a later mode change no longer calls into this
                // disposed view model.
                m_scope.AcquisitionModeChanged.RemoveHandler(AcquisitionMode_Changed);
                ((IDisposable)StartAutoTuneCommand).Dispose();
                ((IDisposable)StopAutoTuneCommand).Dispose();
                ((IDisposable)FullTestCommand).Dispose();
                ((IDisposable)KvKpTestCommand).Dispose();
                ((IDisposable)TestFftCommand).Dispose();
                ((IDisposable)TuneTorqueCommand).Dispose();
                ((IDisposable)ResonanceMoveCommand).Dispose();
                ((IDisposable)IncreaseTorqueLoopCommand).Dispose();
                ((IDisposable)DecreaseTorqueLoopCommand).Dispose();
                ((IDisposable)RollLogsCommand).Dispose();
                ((IDisposable)PrintWaitConditionsCommand).Dispose();
                ((IDisposable)ContinuouslyProcessScopeDataCommand).Dispose();

                // The node view model and all fourteen gain and monitor parameter view models were
                // created in the constructor and are owned here.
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
                MonAmp.Dispose();
                MonVar.Dispose();

                // Removes the three tuner subscriptions made in the constructor, so later tuner
                // updates stop reaching the disposed properties.
                AutoTuner.UpdateScopeDataPlotEvent.RemoveHandler(UpdateScopeDataEvent_Handler);
                AutoTuner.UpdateFilteredScopeDataPlotEvent.RemoveHandler(UpdateFilteredScopeDataEvent_Handler);
                AutoTuner.UpdateFftScopeDataPlotEvent.RemoveHandler(UpdateFftScopeDataEvent_Handler);

                // The handler is removed before the field is disposed, so the field can't call
                // back into this view model during its own disposal.
                m_trackingGainsEnabled.ValueChanged.RemoveHandler(TrackingGainsEnabled_ValueChanged);
                m_trackingGainsEnabled.Dispose();
            }
        }

    }

}
