/*
 * Connects a node's scope and its accuracy enhancement setup to a view. The constructor checks the
 * node, then finds or creates the stored scope settings for the motor's key and serial number. It
 * then builds the three commands, creates the amplitude and phase parameter view models, and
 * subscribes to the setup's three plot events, its target-frequency event and the scope's
 * acquisition-mode event. Each handler either stores the new plot data or only raises
 * PropertyChanged, so bindings read the value again. Dispose removes the same subscriptions and
 * disposes the commands and parameters.
 */
using System;
using System.Collections.Generic;
using DataAcquisition;
using SciChart.Data.Model;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Nodes.Tuning;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Controls.Scope;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// AccuracyEnhancementVM
    /// </summary>
    public class AccuracyEnhancementVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Read and written through AcquisitionMode; its mode-change event stays subscribed until
        /// Dispose.
        /// </summary>
        readonly ISwScope m_scope;
        /// <summary>
        /// Cast to the concrete setup type, so a node with another implementation makes the
        /// constructor throw InvalidCastException.
        /// </summary>
        readonly AccuracyEnhancementSetup m_accEnh;

        /// <summary>
        /// Default constructor, used for seeing the Accuracy Enhancement "designer"
        /// </summary>
        public AccuracyEnhancementVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ClearView.Instance.Settings, ParamVMFactory.Instance)
        {
        }

        /// <summary>
        /// AvVM Constructor
        /// Link View Model to Accuracy Enhancement Model
        /// </summary>
        internal AccuracyEnhancementVM(INode node, PersistentAppSettings settings, IParamVMFactory paramFactory)
        {
            // Checked first because node.Scope and node.AccuracyEnhancementSetup are dereferenced
            // immediately below.
            if (node == null) throw new ArgumentNullException(nameof(node));

            m_scope = node.Scope;
            m_scope.AcquisitionModeChanged.AddHandler(AcquisitionMode_Changed);

            //Get a reference to the AccuracyEnhancement in Model
            m_accEnh = (AccuracyEnhancementSetup)node.AccuracyEnhancementSetup;

            // Setup scope Settings
            if(node.GetKeyAndSerialNumber(out var motorKey, out var serialNum))
            {
                // Read only after GetKeyAndSerialNumber returned true; the serial number is the
                // int key of the inner dictionary.
                var serNum = serialNum.Value;
                
                // Two-level lookup: a motor key seen for the first time gets a new inner
                // dictionary holding just this serial's settings, and a known key missing this
                // serial gets one entry added, so the indexing below cannot throw
                // KeyNotFoundException.
                if (!settings.MotorSpecificSettings.ContainsKey(motorKey))
                {
                    settings.MotorSpecificSettings[motorKey] =
                        new Dictionary<int, MotorSpecificSettings>
                        {
                            [serNum] = new MotorSpecificSettings()
                        };
                }
                else if (!settings.MotorSpecificSettings[motorKey].ContainsKey(serNum))
                {
                    settings.MotorSpecificSettings[motorKey][serNum] = new MotorSpecificSettings();
                }
                
                // Settings come from the application settings entry for this motor key and serial
                // number.
                Settings = settings.MotorSpecificSettings[motorKey][serNum].ScopeSettings;
            }
            else
            {
                // disconnected scope
                Settings = new ScopeSettings();
            }
            
            //Create RelayCommands for Reset Range, Configure, and Cancel Buttons
            ResetRangeClick = new RelayCommand(() => m_accEnh.MaxY = .001);
            // Settings are handed to the model at click time, so a setup runs with whatever the
            // view changed after construction.
            ConfigureClick = new RelayCommand(() =>
            {
                m_accEnh.Settings = Settings;
                m_accEnh.StartSetup(App.ShowMessageBox);
            });
            AbortClick = new RelayCommand(() => m_accEnh.AbortSetup());

            //Create Parameters
            AccEnhAmpl = paramFactory.TryCreate(node, ParameterKeys.hlaUsr_NegativeVbusFault,
                ParamNameFormatEnum.Long).Item2;
            AccEnhPhase = paramFactory.TryCreate(node, ParameterKeys.hlaUsr_VbusOvervoltage,
                ParamNameFormatEnum.Long).Item2;
            // Initial text only; PeakFreq raises no change notification when set later.
            PeakFreq = "0.000";

            // Each subscription here is removed in Dispose.
            m_accEnh.UpdateScopeDataPlotEvent.AddHandler(UpdateScopeDataEvent_Handler);
            m_accEnh.UpdateFftScopeDataPlotEvent.AddHandler(UpdateFftScopeDataEvent_Handler);
            m_accEnh.UpdateFftTargetScopeDataPlotEvent.AddHandler(UpdateFftTargetScopeDataEvent_Handler);
            m_accEnh.TargetFreqChanged.AddHandler(UpdateTargetFreq_Handler);
        }


        /// <summary>
        /// Reset Range Command handler.
        /// </summary>
        public IRelayCommand ResetRangeClick { get; }

        /// <summary>
        /// Configure Command handler.
        /// </summary>
        public IRelayCommand ConfigureClick { get; }

        /// <summary>
        /// Cancel Command handler.
        /// </summary>
        public IRelayCommand AbortClick { get; }

        /// <summary>
        /// Expose Amplitude parameter to View
        /// </summary>
        public IParameterVM AccEnhAmpl { get; set; }

        /// <summary>
        /// Expose Phase parameter to View
        /// </summary>
        public IParameterVM AccEnhPhase { get; set; }

        /// <summary>
        /// Either the stored per-motor settings or a fresh instance when the scope has no key and
        /// serial number.
        /// </summary>
        public ScopeSettings Settings { get; set; }

        /// <summary>
        /// Starts with no lines and a default range, so bindings have a non-null value before the
        /// first plot event.
        /// </summary>
        public ScopeDataEventArgs ScopeData { get; private set; } =
            new ScopeDataEventArgs(Array.Empty<LineSettings>(), new DoubleRange());

        public ScopeDataEventArgs FftTargetScopeData { get; private set; } =
            new ScopeDataEventArgs(Array.Empty<LineSettings>(), new DoubleRange());

        public ScopeDataEventArgs FftScopeData { get; private set; } =
            new ScopeDataEventArgs(Array.Empty<LineSettings>(), new DoubleRange());

        /// <summary>
        /// Replaces the whole args object rather than editing it, then notifies so the plot reads
        /// the new data.
        /// </summary>
        private void UpdateScopeDataEvent_Handler(object sender, ScopeDataEventArgs args)
        {
            ScopeData = args;
            OnPropertyChanged(nameof(ScopeData));
        }
        
        private void UpdateFftTargetScopeDataEvent_Handler(object sender, ScopeDataEventArgs args)
        {
            FftTargetScopeData = args;
            OnPropertyChanged(nameof(FftTargetScopeData));
        }
        
        private void UpdateFftScopeDataEvent_Handler(object sender, ScopeDataEventArgs args)
        {
            FftScopeData = args;
            OnPropertyChanged(nameof(FftScopeData));
        }

        //Acquisition mode
        private void AcquisitionMode_Changed(object sender, EventArgs e) => OnPropertyChanged(nameof(AcquisitionMode));
        /// <summary>
        /// Passes straight through to the scope; notification comes from AcquisitionMode_Changed
        /// when the scope raises its event.
        /// </summary>
        public AcqMode AcquisitionMode { get { return m_scope.AcquisitionMode; } set { m_scope.AcquisitionMode = value; } }

        public string TargetFreq
        {
            // Fixed three decimals with grouping, for example 1234.5 becomes "1,234.500" where the
            // culture uses commas for grouping.
            get => m_accEnh.TargetFreq.ToString("#,##0.000");
            set { 
                // double.Parse uses the current culture and allows group separators, so the text
                // from the getter parses back. Non-numeric text throws FormatException and null
                // throws ArgumentNullException, leaving the model unchanged.
                m_accEnh.TargetFreq = double.Parse(value); 
                OnPropertyChanged(nameof(TargetFreq)); }
        }

        /// <summary>
        /// Raised when the model changes the target frequency itself, so the view refreshes without
        /// going through the setter.
        /// </summary>
        private void UpdateTargetFreq_Handler(object sender, EventArgs args) => OnPropertyChanged(nameof(TargetFreq));

        /// <summary>
        /// Expose PeakFreq parameter to View (C# only variable)
        /// </summary>
        public string PeakFreq { get; set; }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard makes a repeated call do nothing.
            if (!IsDisposed)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    m_scope.AcquisitionModeChanged.RemoveHandler(AcquisitionMode_Changed);
                    m_accEnh.UpdateFftTargetScopeDataPlotEvent.RemoveHandler(UpdateFftTargetScopeDataEvent_Handler); 
                    m_accEnh.UpdateScopeDataPlotEvent.RemoveHandler(UpdateScopeDataEvent_Handler);
                    m_accEnh.UpdateFftScopeDataPlotEvent.RemoveHandler(UpdateFftScopeDataEvent_Handler);
                    m_accEnh.TargetFreqChanged.RemoveHandler(UpdateTargetFreq_Handler);
                    ResetRangeClick.Dispose();
                    ConfigureClick.Dispose();
                    AbortClick.Dispose();
                    // Guarded with ?. unlike the commands, which the constructor always assigns.
                    AccEnhAmpl?.Dispose();
                    AccEnhPhase?.Dispose();
                }
            }
        }
    }
}
