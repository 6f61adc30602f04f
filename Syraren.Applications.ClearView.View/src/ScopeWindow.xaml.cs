/*
 * Code-behind for the scope window. It connects a ScopeVM data context to the ScopeCtl chart and
 * keeps the rest of the window in step with both. When the data context changes, it saves the
 * stored traces of the old view model into that model's settings. It then moves every event
 * subscription to the new model, reloads its stored traces into the chart and rebuilds the
 * per-variable hotkeys. Live samples arrive on PlotPoint and are queued to the UI thread. Zoom
 * history changes drive the timebase warning, and the trigger mode decides which stored-trace and
 * cursor controls are enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;
using DataAcquisition;
using Microsoft.Win32;
using SciChart.Charting.HistoryManagers;
using SciChart.Charting.Model.DataSeries;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.ViewModel.Scope;
using Syraren.Controls.Scope;
using Syraren.Utilities.MvvmToolKit;
using static Syraren.Controls.Scope.ScopeControl;
using Control = System.Windows.Controls.Control;

namespace Syraren.Applications.ClearView.View
{
    public partial class ScopeWindow
    {
        /// <summary>
        /// The view model currently wired up. It is replaced only in
        /// ScopeWindow_DataContextChanged, which first unhooks the previous instance.
        /// </summary>
        private ScopeVM m_scopeVM;
        /// <summary>
        /// Cancelled when the window closes, so that plot work still queued on the dispatcher is
        /// dropped.
        /// </summary>
        private readonly CancellationTokenSource m_cancellationTokenSource = new CancellationTokenSource();
        private readonly CancellationToken m_cancellationToken;
        /// <summary>
        /// Gestures of the hotkey bindings added in code, kept so Window_PreviewKeyChanged can
        /// recognise their key repeats.
        /// </summary>
        private readonly List<KeyGesture> m_gestures = new List<KeyGesture>();
        /// <summary>
        /// Number of input bindings present after InitializeComponent, taken from the markup.
        /// Bindings at or above this index are the ones added in code, and only those are removed
        /// when hotkeys are rebuilt.
        /// </summary>
        private readonly int m_inputBindingsBaseCount;
        /// <summary>
        /// Remembers that continuous plotting was last seen, so Burst mode keeps the stored-trace
        /// controls disabled after a switch from Continuous.
        /// </summary>
        private bool m_continuousPlot;
        /// <summary>
        /// One-shot timer that restores the measure-move button colour after a failed move.
        /// </summary>
        private readonly System.Timers.Timer m_measureMoveTimer;
        /// <summary>
        /// Whether the legend window was open when this window was last hidden, so it can be
        /// reopened when the window is shown again.
        /// </summary>
        private bool m_legendWasOpen;

        public ScopeWindow()
        {
            m_cancellationTokenSource = new CancellationTokenSource();
            m_cancellationToken = m_cancellationTokenSource.Token;
            InitializeComponent();
            DataContextChanged += ScopeWindow_DataContextChanged;
            // Must be read right after InitializeComponent and before any hotkeys are added, or
            // RegisterMonVarHotkeys would also remove bindings declared in markup.
            m_inputBindingsBaseCount = InputBindings.Count;
            RegisterMonVarHotkeys();
            Closing += ScopeWindow_Closing;
            Loaded += ScopeWindow_Loaded;
            // Fires once, 5000 ms after Start, because AutoReset is false. MeasureMoveButton_Click
            // starts it each time a move fails.
            m_measureMoveTimer = new System.Timers.Timer
            {
                Interval = 5000,
                Enabled = false,
                AutoReset = false
            };
            m_measureMoveTimer.Elapsed += MeasureMoveTimer_Elapsed;
        }

        /// <summary>
        /// Runs on a thread-pool thread because it is a System.Timers.Timer, so the brush change is
        /// marshalled to the UI thread with a blocking Invoke.
        /// </summary>
        private void MeasureMoveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.Invoke(
                () =>
                {
                    MeasureMoveButton.Background =
                        (SolidColorBrush)new BrushConverter().ConvertFrom("#DDDDDD");
                }
            );
        }

        /// <summary>
        /// Closes the legend first, then cancels pending plot work before disposing the view model,
        /// so that queued InvokeAsync callbacks do not plot for a disposed model. It then detaches
        /// the handlers that Loaded attached.
        /// </summary>
        private void ScopeWindow_Closing(object sender, EventArgs e)
        {
            ScopeLegendWindowCommand.Close.Execute(this);
            m_cancellationTokenSource.Cancel();
            m_scopeVM?.Dispose();
            ScopeCtl.StopDataAcq -= ScopeCtl_StopDataAcq;
            ScopeCtl.OnWindowClosing();
            Closing -= ScopeWindow_Closing;
            IsVisibleChanged -= ScopeWindow_IsVisibleChanged;
        }

        private void ScopeCtl_StopDataAcq(object sender, EventArgs e)
        {
            m_scopeVM?.StopDataAcq();
        }

        /// <summary>
        /// Runs once, because it unsubscribes itself. Calling the data-context handler here is
        /// harmless even if it already ran: with m_scopeVM set, that handler detaches everything
        /// before attaching again, so no subscription is doubled. Its event args are never read, so
        /// default is enough.
        /// </summary>
        private void ScopeWindow_Loaded(object sender, EventArgs e)
        {
            ScopeWindow_DataContextChanged(this, default);
            ScopeCtl.StopDataAcq += ScopeCtl_StopDataAcq;
            IsVisibleChanged += ScopeWindow_IsVisibleChanged;
            Loaded -= ScopeWindow_Loaded;
        }

        /// <summary>
        /// Removes the bindings from an earlier call by index, starting at the markup count, then
        /// adds one binding per variable that has a hotkey. Channel 0 uses modifier
        /// HotKeyModifier[0] and channel 1 uses HotKeyModifier[1]. With no ScopeVM data context,
        /// only the markup bindings remain.
        /// </summary>
        private void RegisterMonVarHotkeys()
        {
            while (InputBindings.Count > m_inputBindingsBaseCount)
            {
                InputBindings.RemoveAt(m_inputBindingsBaseCount);
                // The gesture list only ever holds gestures of code-added bindings, so it is
                // emptied along with them.
                m_gestures.Clear();
            }

            if (DataContext is ScopeVM vm)
            {
                if (vm.MonVar0List != null)
                {
                    foreach (var varInfo in vm.MonVar0List)
                    {
                        AddMonVarHotkey(varInfo, 0, ScopeVM.HotKeyModifier[0]);
                    }
                }

                if (vm.MonVar1List != null)
                {
                    foreach (var varInfo in vm.MonVar1List)
                    {
                        AddMonVarHotkey(varInfo, 1, ScopeVM.HotKeyModifier[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Each read returns a new RelayCommand. After undoing, it raises ZoomChanged by hand so
        /// the timebase indicator follows the restored range.
        /// </summary>
        public ICommand UndoZoom
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (ScopeCtl != null)
                    {
                        ScopeCtl.UndoZoom();
                        FireZoomChanged();
                    }
                });
            }
        }

        public ICommand RedoZoom
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (ScopeCtl != null)
                    {
                        ScopeCtl.RedoZoom();
                        FireZoomChanged();
                    }
                });
            }
        }

        /// <summary>
        /// Builds a HistoryChangedEventArgs from the zoom manager's current ranges and sends it
        /// through the same ZoomChanged handler the zoom history event uses. The null and 0
        /// arguments are passed as they are.
        /// </summary>
        private void FireZoomChanged()
        {
            IDictionary<SciChart.Charting.HistoryManagers.AxisKey, SciChart.Data.Model.IRange> ranges =
                ScopeCtl.Surface.ZoomHistoryManager.GetCurrent();
            ZoomChanged(this,
                new HistoryChangedEventArgs(null,
                    ranges,
                    0
                ));
        }

        /// <summary>
        /// Order matters. The old view model's stored traces are copied out of the chart before the
        /// chart is cleared and reloaded for the new one, so each model keeps its own stored traces
        /// across a switch.
        /// </summary>
        private void ScopeWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (m_scopeVM != null)
            {
                // Pairs the X and Y values point by point into a dictionary keyed by X.
                // ToDictionary throws if two stored points share an X value.
                m_scopeVM.Settings.StoredCh1Info.Points =
                    ScopeCtl.StoredCh1Points.XValues.Zip(ScopeCtl.StoredCh1Points.YValues,
                            (k, v) => (k: k, v: v))
                        .ToDictionary(x => x.k, x => x.v);
                m_scopeVM.Settings.StoredCh2Info.Points =
                    ScopeCtl.StoredCh2Points.XValues.Zip(ScopeCtl.StoredCh2Points.YValues,
                            (k, v) => (k: k, v: v))
                        .ToDictionary(x => x.k, x => x.v);
                ScopeCtl.StoredCh1Points.DataSeriesChanged -= UpdateStoredCh1Buttons;
                ScopeCtl.StoredCh2Points.DataSeriesChanged -= UpdateStoredCh2Buttons;
                m_scopeVM.PlotPoint -= PlotPoint;
                if (m_scopeVM.MonAmplitude0 != null)
                {
                    m_scopeVM.MonAmplitude0.PropertyChanged -= UpdateCh1YAxisChanged;
                }

                if (m_scopeVM.MonAmplitude1 != null)
                {
                    m_scopeVM.MonAmplitude1.PropertyChanged -= UpdateCh2YAxisChanged;
                }

                if (m_scopeVM.MonVar0 != null)
                {
                    m_scopeVM.MonVar0.PropertyChanged -= UpdateCh1YAxisChanged;
                }

                if (m_scopeVM.MonVar1 != null)
                {
                    m_scopeVM.MonVar1.PropertyChanged -= UpdateCh2YAxisChanged;
                }

                ScopeCtl.Surface.ZoomHistoryManager.RangeHistoryChanged -= ZoomChanged;
                m_scopeVM.PropertyChanged -= TriggerMode_PropertyChanged;
            }

            if (DataContext is ScopeVM vm)
            {
                m_scopeVM = vm;
                m_scopeVM.PlotPoint += PlotPoint;
                ScopeCtl.Surface.ZoomHistoryManager.RangeHistoryChanged += ZoomChanged;
                // The channel 1 axis handler is attached to both the amplitude and the variable,
                // and it is called once for each that is present, so the axis starts with the
                // current scale and label. Each call queues its own update.
                if (m_scopeVM.MonAmplitude0 != null)
                {
                    m_scopeVM.MonAmplitude0.PropertyChanged += UpdateCh1YAxisChanged;
                    UpdateCh1YAxisChanged(m_scopeVM, EventArgs.Empty);
                }

                if (m_scopeVM.MonAmplitude1 != null)
                {
                    m_scopeVM.MonAmplitude1.PropertyChanged += UpdateCh2YAxisChanged;
                    UpdateCh2YAxisChanged(m_scopeVM, EventArgs.Empty);
                }

                if (m_scopeVM.MonVar0 != null)
                {
                    m_scopeVM.MonVar0.PropertyChanged += UpdateCh1YAxisChanged;
                    UpdateCh1YAxisChanged(m_scopeVM, EventArgs.Empty);
                }

                if (m_scopeVM.MonVar1 != null)
                {
                    m_scopeVM.MonVar1.PropertyChanged += UpdateCh2YAxisChanged;
                    UpdateCh2YAxisChanged(m_scopeVM, EventArgs.Empty);
                }

                ScopeCtl.StoredCh1Points.DataSeriesChanged += UpdateStoredCh1Buttons;
                ScopeCtl.StoredCh2Points.DataSeriesChanged += UpdateStoredCh2Buttons;
                // The chart's stored series is cleared before loading, so a view model with no
                // stored points leaves the stored trace empty rather than showing the previous
                // model's trace.
                var ch1Points = m_scopeVM.Settings.StoredCh1Info.Points;
                ScopeCtl.StoredCh1Points.Clear();
                if (m_scopeVM.Settings.StoredCh1Info.Points.Any())
                {
                    ScopeCtl.StoredCh1Points.Append(ch1Points.Keys.ToArray(), ch1Points.Values.ToArray());
                }

                var ch2Points = m_scopeVM.Settings.StoredCh2Info.Points;
                ScopeCtl.StoredCh2Points.Clear();
                if (m_scopeVM.Settings.StoredCh2Info.Points.Any())
                {
                    ScopeCtl.StoredCh2Points.Append(ch2Points.Keys.ToArray(), ch2Points.Values.ToArray());
                }

                // Attached last, and followed by one direct refresh, so the buttons match the new
                // model's trigger mode and stored points.
                m_scopeVM.PropertyChanged += TriggerMode_PropertyChanged;
                UpdateStoredTraceButtons();
            }

            // Called even when the new context is not a ScopeVM, which then removes all code-added
            // hotkeys.
            RegisterMonVarHotkeys();
        }

        /// <summary>
        /// Reacts only to the TriggerMode property. Other view model property changes are ignored.
        /// </summary>
        private void TriggerMode_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("TriggerMode"))
            {
                UpdateStoredTraceButtons();
            }
        }

        /// <summary>
        /// Outside Burst mode, m_continuousPlot is set to whether the mode is Continuous. In Burst
        /// mode it keeps its last value. For example, going from Continuous to Burst leaves it
        /// true, so the stored-trace controls and cursors stay disabled until a non-burst,
        /// non-continuous mode is chosen. With no view model, the flag becomes false and every
        /// control is enabled.
        /// </summary>
        private void UpdateStoredTraceButtons()
        {
            if (m_scopeVM?.TriggerMode != TriggerModeEnum.NORMAL)
            {
                var continuous = m_scopeVM?.TriggerMode == TriggerModeEnum.CONTINUOUS;
                if (m_continuousPlot || continuous)
                {
                    m_continuousPlot = continuous;
                }
            }

            if (m_scopeVM?.TriggerMode == TriggerModeEnum.CONTINUOUS || m_continuousPlot == true)
            {
                if (m_scopeVM != null)
                {
                    // Hiding the stored traces in settings as well as disabling their buttons
                    // keeps a stored trace from being drawn over continuous plotting.
                    m_scopeVM.Settings.StoredCh1Info.DisplayStoredTrace = false;
                    StoredCh1SaveButton.IsEnabled = false;
                    StoredCh1VisibleButton.IsEnabled = false;
                    StoredCh1ClearButton.IsEnabled = false;
                    ToolTipStoredCh1.IsEnabled = false;
                    ToolTipStoredCh1.Visibility = Visibility.Hidden;
                    m_scopeVM.Settings.StoredCh2Info.DisplayStoredTrace = false;
                    StoredCh2SaveButton.IsEnabled = false;
                    StoredCh2VisibleButton.IsEnabled = false;
                    StoredCh2ClearButton.IsEnabled = false;
                    ToolTipStoredCh2.IsEnabled = false;
                    ToolTipStoredCh2.Visibility = Visibility.Hidden;
                    CursorsGroupbox.IsEnabled = false;
                    return;
                }
            }

            // In the enabled state, Save is always available, while Show, Clear and the tooltip
            // need stored points to be present.
            var hasPointsCh1 = ScopeCtl.StoredCh1Points.HasValues;
            StoredCh1SaveButton.IsEnabled = true;
            StoredCh1VisibleButton.IsEnabled = hasPointsCh1;
            StoredCh1ClearButton.IsEnabled = hasPointsCh1;
            ToolTipStoredCh1.IsEnabled = hasPointsCh1;
            ToolTipStoredCh1.Visibility = (hasPointsCh1) ? Visibility.Visible : Visibility.Hidden;
            var hasPointsCh2 = ScopeCtl.StoredCh2Points.HasValues;
            StoredCh2SaveButton.IsEnabled = true;
            StoredCh2VisibleButton.IsEnabled = hasPointsCh2;
            StoredCh2ClearButton.IsEnabled = hasPointsCh2;
            ToolTipStoredCh2.IsEnabled = hasPointsCh2;
            ToolTipStoredCh2.Visibility = (hasPointsCh2) ? Visibility.Visible : Visibility.Hidden;
            CursorsGroupbox.IsEnabled = true;
        }

        /// <summary>
        /// Runs whenever the stored channel 1 series changes. Unlike UpdateStoredTraceButtons, it
        /// checks only the current mode, not m_continuousPlot, and it leaves the Save button
        /// untouched.
        /// </summary>
        private void UpdateStoredCh1Buttons(object sender, EventArgs e)
        {
            if (m_scopeVM?.TriggerMode == TriggerModeEnum.CONTINUOUS)
            {
                StoredCh1VisibleButton.IsEnabled = false;
                StoredCh1ClearButton.IsEnabled = false;
                ToolTipStoredCh1.IsEnabled = false;
                ToolTipStoredCh1.Visibility = Visibility.Hidden;
                return;
            }

            var hasPoints = ScopeCtl.StoredCh1Points.HasValues;
            StoredCh1VisibleButton.IsEnabled = hasPoints;
            StoredCh1ClearButton.IsEnabled = hasPoints;
            ToolTipStoredCh1.IsEnabled = hasPoints;
            ToolTipStoredCh1.Visibility = (hasPoints) ? Visibility.Visible : Visibility.Hidden;
        }

        private void UpdateStoredCh2Buttons(object sender, EventArgs e)
        {
            if (m_scopeVM?.TriggerMode == TriggerModeEnum.CONTINUOUS)
            {
                StoredCh2VisibleButton.IsEnabled = false;
                StoredCh2ClearButton.IsEnabled = false;
                ToolTipStoredCh2.IsEnabled = false;
                ToolTipStoredCh2.Visibility = Visibility.Hidden;
                return;
            }

            var hasPoints = ScopeCtl.StoredCh2Points.HasValues;
            StoredCh2VisibleButton.IsEnabled = hasPoints;
            StoredCh2ClearButton.IsEnabled = hasPoints;
            ToolTipStoredCh2.IsEnabled = hasPoints;
            ToolTipStoredCh2.Visibility = (hasPoints) ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// May be called off the UI thread, so the point is queued to the dispatcher without
        /// waiting. The cancellation token lets queued plots be dropped once the window closes.
        /// Senders or args of other types are ignored.
        /// </summary>
        private void PlotPoint(object sender, EventArgs e)
        {
            if (sender is IDataAcqPoint point && e is DataAcquisitionPointEventArgs eventArgs)
            {
                try
                {
                    Dispatcher.InvokeAsync(() => { ScopeCtl.PlotPoints(point, eventArgs.Trigger); },
                        System.Windows.Threading.DispatcherPriority.Normal, m_cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Shows the warning (red border, tooltip and LED) only when the X range differs from the
        /// initial zoom scale and there is zoom history to undo. If SameInitialZoomScaleXAxis
        /// yields null, the negation stays null and the indicators are left as they are.
        /// </summary>
        private void ZoomChanged(object sender, HistoryChangedEventArgs e)
        {
            bool? needsRedline = !ScopeCtl.SameInitialZoomScaleXAxis(e.NewRanges);
            var canUndoZoom = ScopeCtl.CanUndoZoom();
            if (needsRedline != null)
            {
                TimeBaseBox.BorderBrush = needsRedline.Value && canUndoZoom
                    ? Brushes.Red
                    : (SolidColorBrush)new BrushConverter().ConvertFrom("#999999");
                TimeBaseBox.ToolTip = needsRedline.Value && canUndoZoom
                    ? "The current scope view has been zoomed or panned. The displayed\ntimebase may not be accurate due to the level of zooming."
                    : null;
                ZoomLED.State = needsRedline.Value & canUndoZoom;
            }
        }

        /// <summary>
        /// Does nothing unless both the amplitude and the variable exist and the amplitude text
        /// parses as a double. The parsed value sets the channel 1 scale. The axis title is then
        /// set to the variable label with the amplitude units in brackets, and the buffered samples
        /// are discarded so the trace restarts.
        /// </summary>
        private void UpdateCh1YAxisChanged(object sender, EventArgs e)
        {
            if (m_scopeVM?.MonAmplitude0 != null && m_scopeVM.MonVar0 != null &&
                double.TryParse(m_scopeVM.MonAmplitude0.Value, out var limit))
            {
                Dispatcher.InvokeAsync(() =>
                {
                    ScopeCtl.LoadScaleChannel1(limit);
                    var label = m_scopeVM.MonVar0.Label + " (" + m_scopeVM.MonAmplitude0.Units + ")";
                    ScopeCtl.SetAxisTitle(YAxesKeys.YAxis1, "◀ " + label + " ▶");
                    ClearBuffers();
                });
            }
        }

        /// <summary>
        /// Channel 2 counterpart of UpdateCh1YAxisChanged, using MonAmplitude1 and MonVar1 and the
        /// channel 2 scale and axis.
        /// </summary>
        private void UpdateCh2YAxisChanged(object sender, EventArgs e)
        {
            if (m_scopeVM?.MonAmplitude1 != null && m_scopeVM.MonVar1 != null &&
                double.TryParse(m_scopeVM.MonAmplitude1.Value, out var limit))
            {
                Dispatcher.InvokeAsync(() =>
                {
                    ScopeCtl.LoadScaleChannel2(limit);
                    var label = m_scopeVM.MonVar1.Label + " (" + m_scopeVM.MonAmplitude1.Units + ")";
                    ScopeCtl.SetAxisTitle(YAxesKeys.YAxis2, "◀ " + label + " ▶");
                    ClearBuffers();
                });
            }
        }

        /// <summary>
        /// The view model's stored amplitude is updated only when the chart reports that it stored
        /// channel 1.
        /// </summary>
        private void StoreCh1_Click(object sender, RoutedEventArgs e)
        {
            if (m_scopeVM != null && ScopeCtl.StoreChannel1())
            {
                m_scopeVM.UpdateStoredMonAmplitude0();
            }
        }

        private void StoreCh2_Click(object sender, RoutedEventArgs e)
        {
            // Unlike channel 1, storing channel 2 also requires Channel2Enabled on the view model.
            if (m_scopeVM is {Channel2Enabled: true} && ScopeCtl.StoreChannel2())
            {
                m_scopeVM.UpdateStoredMonAmplitude1();
            }
        }

        private void ShowStoredCh1_Click(object sender, RoutedEventArgs e)
        {
            ScopeCtl.ToggleStoredChannel1();
        }

        private void ShowStoredCh2_Click(object sender, RoutedEventArgs e)
        {
            ScopeCtl.ToggleStoredChannel2();
        }

        /// <summary>
        /// Clears the chart's stored trace, then puts the stored-trace settings back to their
        /// defaults so the cleared trace is not reloaded on a later data context change.
        /// </summary>
        private void ClearStoredCh1_Click(object sender, RoutedEventArgs e)
        {
            ScopeCtl.ClearStoredChannel1();
            m_scopeVM?.Settings.StoredCh1Info.ApplyDefaults();
        }

        private void ClearStoredCh2_Click(object sender, RoutedEventArgs e)
        {
            ScopeCtl.ClearStoredChannel2();
            m_scopeVM?.Settings.StoredCh2Info.ApplyDefaults();
        }

        /// <summary>
        /// Clears the view model buffer before the chart buffers. Any exception from either is
        /// swallowed, so a failure here never breaks an axis update.
        /// </summary>
        private void ClearBuffers()
        {
            try
            {
                if (m_scopeVM != null)
                {
                    m_scopeVM.ClearBuffer();
                    ScopeCtl.ClearBuffers();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Reopens the legend when the window becomes visible after it had been open. In every
        /// other case the assignment records whether the legend is open now and closes it if so.
        /// For example, hiding with the legend open stores true and closes it, and the next show
        /// reopens it.
        /// </summary>
        private void ScopeWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool visible && visible && m_legendWasOpen)
            {
                ScopeLegendWindowCommand.Open.Execute(this);
            }
            else if (m_legendWasOpen = ScopeLegendWindowCommand.IsOpen)
            {
                ScopeLegendWindowCommand.Close.Execute(this);
            }
        }

        private void ScopeLegend_Click(object sender, RoutedEventArgs e)
        {
            ScopeLegendWindowCommand.Open.Execute(this);
        }

        /// <summary>
        /// Runs on key down and key up, so chart zoom is enabled exactly while either Ctrl key is
        /// held. Auto-repeats of a registered hotkey gesture are marked handled, so holding a
        /// hotkey does not fire its command over and over.
        /// </summary>
        private void Window_PreviewKeyChanged(object sender, KeyEventArgs e)
        {
            ScopeCtl.ZoomEnabled = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            e.Handled = e.IsRepeat && m_gestures.Exists(x => x.Matches(this, e));
        }

        /// <summary>
        /// Resets zoom only when the chart's trigger mode is Burst. In other modes the command does
        /// nothing.
        /// </summary>
        public ICommand ResetZoom
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (ScopeCtl is {TriggerMode: TriggerModeEnum.NORMAL})
                    {
                        ScopeCtl.ResetZoom();
                    }
                });
            }
        }

        /// <summary>
        /// Each live channel is labelled with its variable label and the units in brackets, while
        /// stored traces fall back to "N/A". Returns null when there is no chart.
        /// </summary>
        public string GetScopeData()
        {
            string scopeData = null;
            if (ScopeCtl != null)
            {
                scopeData = ScopeCtl.GetTraceData(m_scopeVM?.MonVar0?.Label + " (" + m_scopeVM?.MonAmplitude0?.Units + ")",
                    m_scopeVM?.MonVar1?.Label + " (" + m_scopeVM?.MonAmplitude1?.Units + ")",
                    m_scopeVM?.Settings.StoredCh1Info?.Label ?? "N/A",
                    m_scopeVM?.Settings.StoredCh2Info?.Label ?? "N/A"
                    );
            }

            return scopeData;
        }

        /// <summary>
        /// Does nothing more than show a message when there is no trace text. Otherwise it asks for
        /// a file path, checks that the file can be opened, and only then writes the whole text.
        /// </summary>
        public void SaveScopeData()
        {
            var traceData = GetScopeData();
            if (string.IsNullOrWhiteSpace(traceData))
            {
                var messageParams = new MessageBoxParamGroup(
                    "No scope data to export. In order to export scope data, the scope should be displayed and data must be displayed on it.",
                    "No Scope Data to Export", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                MessageBoxWindowCommand.Show(this, messageParams);
                return;
            }

            // Stays empty unless the write fails. The finally block shows a message only when it
            // was set.
            var message = string.Empty;
            var saveDialog = new SaveFileDialog
            {
                Filter = "All files (*.*)|*.*",
                DefaultExt = "csv",
                Title = "Save As",
                CreatePrompt = false,
                OverwritePrompt = true,
                RestoreDirectory = true,
                InitialDirectory = string.Empty
            };
            var result = saveDialog.ShowDialog();
            if (result != true)
            {
                return;
            }

            //The SaveFileDialog provides a prompt to the user to prevent overwriting an 
            //existing file, but this doesn't explicitly check the existing file's permissions. 
            //So try one File IO operation so the user can gets a popup early on as opposed to 
            //after creating a big data file.
            try
            {
                // Opening the StreamWriter creates the file, or empties an existing one, before
                // any data is written.
                var probeStream = new StreamWriter(saveDialog.FileName);
                probeStream.Close();
            }
            catch (Exception e)
            {
                var messageParams = new MessageBoxParamGroup(
                    $"Error opening file for writing - make sure the file is writable.\n\n{e.Message}",
                    "Error: Can't access file", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                MessageBoxWindowCommand.Show(this, messageParams);
                return;
            }

            // Writes the complete text in one call to a freshly opened writer, which replaces the
            // file's contents.
            try
            {
                using var file = new StreamWriter(saveDialog.FileName);
                file.Write(traceData);
                file.Close();
            }
            catch (Exception e)
            {
                // The message shown includes the exception text and its stack trace.
                message = $"*** Failed creating scope data file {saveDialog.FileName} " +
                          $"Err.msg: {e.Message} Trace: {e.StackTrace}";
            }
            finally
            {
                if (!string.IsNullOrWhiteSpace(message))
                {
                    var messageParams = new MessageBoxParamGroup($"Error: {message}", "Save Scope Data Error",
                        MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                    MessageBoxWindowCommand.Show(this, messageParams);
                }
            }
        }

        private void ResetCursorsButton_Click(object sender, RoutedEventArgs e)
        {
            ScopeCtl.ResetCursors();
        }

        /// <summary>
        /// When the chart refuses the move, the button takes a highlight colour and the one-shot
        /// timer puts the default back after 5 seconds. Starting the timer again before it fires
        /// restarts the 5 second wait.
        /// </summary>
        private void MeasureMoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ScopeCtl.MeasureMove())
            {
                MeasureMoveButton.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FB8383");
                m_measureMoveTimer.Start();
            }
        }

        /// <summary>
        /// Collapses the matching expander whenever its group box is disabled. The expander field
        /// is null-checked in case it is not yet assigned when the event fires.
        /// </summary>
        private void VerticalCursorsLiveGroupBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(false) && ExpanderCursorsXLive != null)
            {
                ExpanderCursorsXLive.IsExpanded = false;
            }
        }

        private void VerticalCursorsStoredGroupBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(false) && ExpanderCursorsXStored != null)
            {
                ExpanderCursorsXStored.IsExpanded = false;
            }
        }

        private void HorizontalCursorsLiveGroupBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(false) && ExpanderCursorsYLive != null)
            {
                ExpanderCursorsYLive.IsExpanded = false;
            }
        }

        /// <summary>
        /// Variables without a hotkey get no binding. The command is bound by path to SetMonVar on
        /// m_scopeVM, so m_scopeVM must already be the current view model, which
        /// ScopeWindow_DataContextChanged sets before it calls RegisterMonVarHotkeys. The parameter
        /// is a two-element array: the channel index, then the variable cast to ushort.
        /// </summary>
        private void AddMonVarHotkey(ScopeVariableInfo info, ushort channel, ModifierKeys modifier)
        {
            if (!info.Hotkey.HasValue)
            {
                return;
            }

            var kb = new KeyBinding();
            BindingOperations.SetBinding(kb, InputBinding.CommandProperty,
                new Binding
                {
                    Path = new PropertyPath(nameof(ScopeVM.SetMonVar)),
                    Source = m_scopeVM,
                }
            );
            ushort[] parameters = {channel, (ushort)info.Variable};
            kb.CommandParameter = parameters;
            var gesture = new KeyGesture(info.Hotkey.Value, modifier);
            m_gestures.Add(gesture);
            kb.Gesture = gesture;
            InputBindings.Add(kb);
        }
    }
}
