/*
 * Presents one motor's accuracy-enhancement setup to a WPF view. The constructor takes the scope
 * and setup from the node and links a per-motor ScopeSettings object to persistent settings. It
 * then builds the commands and subscribes to the setup's plot and target-frequency events. Each
 * event handler stores the new data and raises PropertyChanged so bindings refresh. Dispose
 * detaches every handler the constructor attached and disposes the two parameter view models.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SciChart.Data.Model;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Nodes.Tuning;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Controls.Scope;
using Syraren.Utilities.MvvmToolKit;

using sFndCLIWrapper;


namespace Syraren.Applications.ClearView.ViewModel
{
    public class AccuracyEnhancementVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        private readonly ISwScope m_scope;
        private readonly AccuracyEnhancementSetup m_accEnh;

        /// <summary>
        /// Binds to whichever node is active in the application's network tree when this runs, so
        /// it throws just as the injected constructor does if that node has no scope or setup.
        /// </summary>
        public AccuracyEnhancementVM()
            : this( ClearView.Instance.NetworkTree.ActiveNode, ClearView.Instance.Settings,
                    ParamVMFactory.Instance ) { }

        /// <summary>
        /// The three plots start with no lines and a default range, so bindings read a non-null
        /// value before the setup's first event.
        /// </summary>
        public ScopeDataEventArgs ScopeData { get; private set; } = new ScopeDataEventArgs(Array.Empty<LineSettings>(), new DoubleRange(), null);
        public ScopeDataEventArgs FftTargetScopeData { get; private set; } = new ScopeDataEventArgs(Array.Empty<LineSettings>(), new DoubleRange(), null);
        public ScopeDataEventArgs FftScopeData { get; private set; } = new ScopeDataEventArgs(Array.Empty<LineSettings>(), new DoubleRange(), null);

        /// <summary>
        /// Both node checks run before any handler is attached, so a rejected node leaves no
        /// subscriptions behind.
        /// </summary>
        internal AccuracyEnhancementVM(INode node, PersistentAppSettings settings, IParamVMFactory paramFactory)
        {
            if (node == null)
                throw new ArgumentNullException( nameof( node ) );

            var scope = node.Scope;
            if (scope == null)
                throw new NotSupportedException("Window not supported if there is no scope.");

            m_scope = scope;

            var accEnh = node.AccuracyEnhancementSetup as AccuracyEnhancementSetup;
            if (accEnh == null)
                throw new NotSupportedException("Window not supported if there is no AccuraccyEnhancementSetup");

            m_accEnh = accEnh;

            m_scope.AcquisitionModeChanged.AddHandler(AcquisitionMode_Changed);

            // Settings are stored by key and then by serial number, and any missing level is
            // created. Settings then refers to the stored object, so edits land in persistent
            // settings and a motor opened again gets its earlier values. A node without a key or
            // serial number gets a fresh ScopeSettings that is not stored.
            if (node.GetKeyAndSerialNumber(out var key, out var serialNum))
            {
                var serialNumValue = serialNum.Value;
                if (!settings.MotorSpecificSettings.ContainsKey(key))
                    settings.MotorSpecificSettings[key] = new Dictionary<int, MotorSpecificSettings>() { { serialNumValue, new MotorSpecificSettings() } };
                else if (!settings.MotorSpecificSettings[key].ContainsKey(serialNumValue))
                    settings.MotorSpecificSettings[key][serialNumValue] = new MotorSpecificSettings();
                Settings = settings.MotorSpecificSettings[key][serialNumValue].ScopeSettings;
            }
            else
            {
                Settings = new ScopeSettings();
            }

            ResetRangeClick = new RelayCommandWrapper(() =>
            {
                m_accEnh.MaxY = .001;
            });

            ConfigureClick = new RelayCommandWrapper(() =>
            {
                // The current Settings are handed over on every start, so edits made after
                // construction take effect on the next run.
                m_accEnh.Settings = Settings;
                m_accEnh.StartSetup(App.ShowMessageBox);
            });
            AbortClick = new RelayCommandWrapper(() =>
            {
                m_accEnh.AbortSetup();
            });

            // The success flag is not checked, and each property takes whatever the factory
            // returns; Dispose guards both with null checks.
            var (success, paramVM) = paramFactory.TryCreate( node, ParameterKeys.AccEnhAmpl );
            AccEnhAmpl = paramVM;

            (success, paramVM) = paramFactory.TryCreate( node, ParameterKeys.AccEnhPhase );
            AccEnhPhase = paramVM;

            // PeakFreq is a plain auto-property, so this value reaches the view only through the
            // first binding read.
            PeakFreq = "0.000";

            m_accEnh.UpdateScopeDataPlotEvent.AddHandler(UpdateScopeDataEvent_Handler);
            m_accEnh.UpdateFftScopeDataPlotEvent.AddHandler(UpdateFftScopeDataEvent_Handler);
            m_accEnh.UpdateFftTargetScopeDataPlotEvent.AddHandler(UpdateFftTargetScopeDataEvent_Handler);
            m_accEnh.TargetFreqChanged.AddHandler(UpdateTargetFreq_Handler);
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllMotors;

        public IRelayCommand ResetRangeClick { get; }
        public IRelayCommand ConfigureClick { get; }
        public IRelayCommand AbortClick { get; }

        public IParameterVM AccEnhAmpl { get; set; }

        public IParameterVM AccEnhPhase { get; set; }

        public ScopeSettings Settings { get; set; }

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

        /// <summary>
        /// Raises AcquisitionMode's change when the scope's mode changes from anywhere else, since
        /// the property only forwards to the scope.
        /// </summary>
        private void AcquisitionMode_Changed(object sender, EventArgs e) => OnPropertyChanged(nameof(AcquisitionMode));

        public DataAcquisition.AcqMode AcquisitionMode
        {
            get => m_scope.AcquisitionMode;
            set => m_scope.AcquisitionMode = value;
        }

        public string TargetFreq
        {
            // Formats with group separators and three decimals in the current culture, so 1234.5
            // shows as "1,234.500" under en-US. The setter parses with the same culture, and text
            // that is not a number throws FormatException.
            get { return m_accEnh.TargetFreq.ToString("#,##0.000", System.Globalization.CultureInfo.CurrentCulture); }
            set
            {
                m_accEnh.TargetFreq = double.Parse(value, System.Globalization.CultureInfo.CurrentCulture);
                OnPropertyChanged(nameof(TargetFreq));
            }
        }

        /// <summary>
        /// Covers changes the setup makes to the target frequency itself, which the setter would
        /// not see.
        /// </summary>
        private void UpdateTargetFreq_Handler(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(TargetFreq));
        }

        public string PeakFreq { get; set; }

        #region IDisposable Support

        private bool m_disposed;

        /// <summary>
        /// m_disposed makes repeated calls do nothing. Handlers and parameter view models are
        /// released only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_scope.AcquisitionModeChanged.RemoveHandler(AcquisitionMode_Changed);
                    m_accEnh.UpdateFftTargetScopeDataPlotEvent.RemoveHandler(UpdateFftTargetScopeDataEvent_Handler);
                    m_accEnh.UpdateScopeDataPlotEvent.RemoveHandler(UpdateScopeDataEvent_Handler);
                    m_accEnh.UpdateFftScopeDataPlotEvent.RemoveHandler(UpdateFftScopeDataEvent_Handler);
                    m_accEnh.TargetFreqChanged.RemoveHandler(UpdateTargetFreq_Handler);
                    AccEnhAmpl?.Dispose();
                    AccEnhPhase?.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
