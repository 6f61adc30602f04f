using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DataAcquisition;
using Microsoft.Win32;
using SciChart.Charting.HistoryManagers;
using SciChart.Charting.Model.DataSeries;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.ViewModel.Scope;
using Syraren.Controls.Scope;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.MvvmToolKit.Controls;

namespace Syraren.Applications.ClearView.View;

public class ScopeWindow : PersistedLocationWindow, System.Windows.Markup.IComponentConnector
{
	private ScopeVM m_scopeVM;

	private readonly CancellationTokenSource m_cancellationTokenSource = new CancellationTokenSource();

	private readonly CancellationToken m_cancellationToken;

	private readonly int m_inputBindingsBaseCount;

	private readonly List<KeyGesture> m_gestures = new List<KeyGesture>();

	private bool m_continuousPlot;

	private readonly System.Timers.Timer m_measureMoveTimer;

	private bool m_legendWasOpen;

	internal ScopeControl ScopeCtl;

	internal PageableTextBox TimeBaseBox;

	internal ComboBoxNoF4 ScopeVarCh1;

	internal ParamEditableNoLabelControl ScaleBoxCh1;

	internal CustomToolTip ToolTipStoredCh1;

	internal System.Windows.Controls.Button StoredCh1SaveButton;

	internal System.Windows.Controls.Button StoredCh1VisibleButton;

	internal System.Windows.Controls.Button StoredCh1ClearButton;

	internal ComboBoxNoF4 ScopeVarCh2;

	internal ParamEditableNoLabelControl ScaleBoxCh2;

	internal CustomToolTip ToolTipStoredCh2;

	internal System.Windows.Controls.Button StoredCh2SaveButton;

	internal System.Windows.Controls.Button StoredCh2VisibleButton;

	internal System.Windows.Controls.Button StoredCh2ClearButton;

	internal LedControl ZoomLED;

	internal System.Windows.Controls.GroupBox CursorsGroupbox;

	internal System.Windows.Controls.Button ResetCursorsButton;

	internal System.Windows.Controls.Button MeasureMoveButton;

	internal System.Windows.Controls.Expander ExpanderCursorsXLive;

	internal System.Windows.Controls.Expander ExpanderCursorsXStored;

	internal System.Windows.Controls.Expander ExpanderCursorsYLive;

	internal System.Windows.Controls.RadioButton IoAStateOutput;

	internal System.Windows.Controls.RadioButton IoBStateOutput;

	private bool _contentLoaded;

	public WindowManager WindowManager { get; } = WindowManager.Instance;

	public ScopeWindow()
	{
		m_cancellationTokenSource = new CancellationTokenSource();
		m_cancellationToken = m_cancellationTokenSource.Token;
		InitializeComponent();
		base.DataContextChanged += ScopeWindow_DataContextChanged;
		m_inputBindingsBaseCount = base.InputBindings.Count;
		RegisterMonVarHotkeys();
		base.Closing += ScopeWindow_Closing;
		base.Loaded += ScopeWindow_Loaded;
		m_measureMoveTimer = new System.Timers.Timer
		{
			Interval = 5000.0,
			Enabled = false,
			AutoReset = false
		};
		m_measureMoveTimer.Elapsed += MeasureMoveTimer_Elapsed;
	}

	~ScopeWindow()
	{
		m_cancellationTokenSource.Dispose();
		m_measureMoveTimer.Dispose();
	}

	private void MeasureMoveTimer_Elapsed(object sender, ElapsedEventArgs e)
	{
		base.Dispatcher.Invoke(delegate
		{
			MeasureMoveButton.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#9CBEDC");
		});
	}

	private void ScopeWindow_Closing(object sender, EventArgs e)
	{
		base.Closing -= ScopeWindow_Closing;
		base.IsVisibleChanged -= ScopeWindow_IsVisibleChanged;
		base.DataContextChanged -= ScopeWindow_DataContextChanged;
		Keyboard.ClearFocus();
		WindowManager.Close.Execute("ScopeLegendWindow");
		m_cancellationTokenSource.Cancel();
		m_scopeVM?.Dispose();
		ScopeCtl.StopDataAcq -= ScopeCtl_StopDataAcq;
		ScopeCtl.OnWindowClosing();
	}

	private void ScopeCtl_StopDataAcq(object sender, EventArgs e)
	{
		m_scopeVM?.StopDataAcq();
	}

	private void ScopeWindow_Loaded(object sender, EventArgs e)
	{
		ScopeWindow_DataContextChanged(this, default(DependencyPropertyChangedEventArgs));
		ScopeCtl.StopDataAcq += ScopeCtl_StopDataAcq;
		base.IsVisibleChanged += ScopeWindow_IsVisibleChanged;
		base.Loaded -= ScopeWindow_Loaded;
	}

	private void RegisterMonVarHotkeys()
	{
		while (base.InputBindings.Count > m_inputBindingsBaseCount)
		{
			base.InputBindings.RemoveAt(m_inputBindingsBaseCount);
			m_gestures.Clear();
		}
		if (!(base.DataContext is ScopeVM scopeVM))
		{
			return;
		}
		if (scopeVM.MonVar0List != null)
		{
			foreach (ScopeVariableInfo variable0 in scopeVM.MonVar0List)
			{
				AddMonVarHotkey(variable0, 0, ScopeVM.HotKeyModifier[0]);
			}
		}
		if (scopeVM.MonVar1List == null)
		{
			return;
		}
		foreach (ScopeVariableInfo variable1 in scopeVM.MonVar1List)
		{
			AddMonVarHotkey(variable1, 1, ScopeVM.HotKeyModifier[1]);
		}
	}

	public System.Windows.Input.ICommand UndoZoom => new RelayCommandWrapper(delegate
	{
		if (ScopeCtl != null)
		{
			ScopeCtl.UndoZoom();
			FireZoomChanged();
		}
	});

	public System.Windows.Input.ICommand RedoZoom => new RelayCommandWrapper(delegate
	{
		if (ScopeCtl != null)
		{
			ScopeCtl.RedoZoom();
			FireZoomChanged();
		}
	});

	private void FireZoomChanged()
	{
		IDictionary<AxisKey, SciChart.Data.Model.IRange> newRanges = ScopeCtl.Surface.ZoomHistoryManager.GetCurrent();
		Zoom_RangeHistoryChanged(this, new HistoryChangedEventArgs(null, newRanges));
	}

	private void ScopeWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if (m_scopeVM != null)
		{
			m_scopeVM.Settings.StoredCh1Info.Points = (from x in ScopeCtl.StoredCh1Points.XValues.Zip(ScopeCtl.StoredCh1Points.YValues, (double k, double v) => (Key: k, Value: v))
				select (x.Key, x.Value)).ToDictionary(((double Key, double Value) x) => x.Key, ((double Key, double Value) x) => x.Value);
			m_scopeVM.Settings.StoredCh2Info.Points = (from x in ScopeCtl.StoredCh2Points.XValues.Zip(ScopeCtl.StoredCh2Points.YValues, (double k, double v) => (Key: k, Value: v))
				select (x.Key, x.Value)).ToDictionary(((double Key, double Value) x) => x.Key, ((double Key, double Value) x) => x.Value);
			ScopeCtl.StoredCh1Points.DataSeriesChanged -= StoredCh1Points_DataSeriesChanged;
			ScopeCtl.StoredCh2Points.DataSeriesChanged -= StoredCh2Points_DataSeriesChanged;
			m_scopeVM.PlotPoint -= PlotPoint;
			if (m_scopeVM.MonAmplitude0 != null)
			{
				m_scopeVM.MonAmplitude0.PropertyChanged -= Ch1YAxisScale_PropertyChanged;
			}
			if (m_scopeVM.MonAmplitude1 != null)
			{
				m_scopeVM.MonAmplitude1.PropertyChanged -= Ch2YAxisScale_PropertyChanged;
			}
			if (m_scopeVM.MonVar0 != null)
			{
				m_scopeVM.MonVar0.PropertyChanged -= Ch1YAxisScale_PropertyChanged;
			}
			if (m_scopeVM.MonVar1 != null)
			{
				m_scopeVM.MonVar1.PropertyChanged -= Ch2YAxisScale_PropertyChanged;
			}
			ScopeCtl.Surface.ZoomHistoryManager.RangeHistoryChanged -= Zoom_RangeHistoryChanged;
			m_scopeVM.PropertyChanged -= TriggerMode_PropertyChanged;
			ScopeVarCh1.Text = string.Empty;
			ScopeVarCh2.Text = string.Empty;
		}
		if (base.DataContext is ScopeVM scopeVM)
		{
			m_scopeVM = scopeVM;
			m_scopeVM.PlotPoint += PlotPoint;
			ScopeCtl.Surface.ZoomHistoryManager.RangeHistoryChanged += Zoom_RangeHistoryChanged;
			if (m_scopeVM.MonAmplitude0 != null)
			{
				m_scopeVM.MonAmplitude0.PropertyChanged += Ch1YAxisScale_PropertyChanged;
				Ch1YAxisScale_PropertyChanged(m_scopeVM, EventArgs.Empty);
			}
			if (m_scopeVM.MonAmplitude1 != null)
			{
				m_scopeVM.MonAmplitude1.PropertyChanged += Ch2YAxisScale_PropertyChanged;
				Ch2YAxisScale_PropertyChanged(m_scopeVM, EventArgs.Empty);
			}
			if (m_scopeVM.MonVar0 != null)
			{
				m_scopeVM.MonVar0.PropertyChanged += Ch1YAxisScale_PropertyChanged;
				Ch1YAxisScale_PropertyChanged(m_scopeVM, EventArgs.Empty);
			}
			if (m_scopeVM.MonVar1 != null)
			{
				m_scopeVM.MonVar1.PropertyChanged += Ch2YAxisScale_PropertyChanged;
				Ch2YAxisScale_PropertyChanged(m_scopeVM, EventArgs.Empty);
			}
			ScopeCtl.StoredCh1Points.DataSeriesChanged += StoredCh1Points_DataSeriesChanged;
			ScopeCtl.StoredCh2Points.DataSeriesChanged += StoredCh2Points_DataSeriesChanged;
			Dictionary<double, double> points = m_scopeVM.Settings.StoredCh1Info.Points;
			ScopeCtl.StoredCh1Points.Clear();
			try
			{
				if (m_scopeVM.Settings.StoredCh1Info.Points.Any())
				{
					ScopeCtl.StoredCh1Points.Append(points.Keys.ToArray(), points.Values.ToArray());
				}
			}
			catch
			{
				ScopeCtl.StoredCh1Points.Clear();
			}
			Dictionary<double, double> points2 = m_scopeVM.Settings.StoredCh2Info.Points;
			ScopeCtl.StoredCh2Points.Clear();
			try
			{
				if (m_scopeVM.Settings.StoredCh2Info.Points.Any())
				{
					ScopeCtl.StoredCh2Points.Append(points2.Keys.ToArray(), points2.Values.ToArray());
				}
			}
			catch
			{
				ScopeCtl.StoredCh2Points.Clear();
			}
			m_scopeVM.PropertyChanged += TriggerMode_PropertyChanged;
			UpdateStoredTraceButtons();
		}
		RegisterMonVarHotkeys();
	}

	private void TriggerMode_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName.Equals("TriggerMode", StringComparison.OrdinalIgnoreCase))
		{
			UpdateStoredTraceButtons();
		}
	}

	private void UpdateStoredTraceButtons()
	{
		bool continuousPlot;
		if (m_scopeVM?.TriggerMode != TriggerModeEnum.Retrigger)
		{
			TriggerModeEnum? triggerMode = m_scopeVM?.TriggerMode;
			continuousPlot = triggerMode == TriggerModeEnum.ContinuousPlot;
			if (m_continuousPlot | continuousPlot)
			{
				m_continuousPlot = continuousPlot;
			}
		}
		if (m_scopeVM?.TriggerMode == TriggerModeEnum.ContinuousPlot || m_continuousPlot)
		{
			if (m_scopeVM != null)
			{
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
		continuousPlot = ScopeCtl.StoredCh1Points.HasValues;
		StoredCh1SaveButton.IsEnabled = true;
		StoredCh1VisibleButton.IsEnabled = continuousPlot;
		StoredCh1ClearButton.IsEnabled = continuousPlot;
		ToolTipStoredCh1.IsEnabled = continuousPlot;
		ToolTipStoredCh1.Visibility = (continuousPlot ? Visibility.Visible : Visibility.Hidden);
		bool hasValues = ScopeCtl.StoredCh2Points.HasValues;
		StoredCh2SaveButton.IsEnabled = true;
		StoredCh2VisibleButton.IsEnabled = hasValues;
		StoredCh2ClearButton.IsEnabled = hasValues;
		ToolTipStoredCh2.IsEnabled = hasValues;
		ToolTipStoredCh2.Visibility = (hasValues ? Visibility.Visible : Visibility.Hidden);
		CursorsGroupbox.IsEnabled = true;
	}

	private void StoredCh1Points_DataSeriesChanged(object sender, EventArgs e)
	{
		if (m_scopeVM?.TriggerMode == TriggerModeEnum.ContinuousPlot)
		{
			StoredCh1VisibleButton.IsEnabled = false;
			StoredCh1ClearButton.IsEnabled = false;
			ToolTipStoredCh1.IsEnabled = false;
			ToolTipStoredCh1.Visibility = Visibility.Hidden;
		}
		else
		{
			bool hasValues = ScopeCtl.StoredCh1Points.HasValues;
			StoredCh1VisibleButton.IsEnabled = hasValues;
			StoredCh1ClearButton.IsEnabled = hasValues;
			ToolTipStoredCh1.IsEnabled = hasValues;
			ToolTipStoredCh1.Visibility = (hasValues ? Visibility.Visible : Visibility.Hidden);
		}
	}

	private void StoredCh2Points_DataSeriesChanged(object sender, EventArgs e)
	{
		if (m_scopeVM?.TriggerMode == TriggerModeEnum.ContinuousPlot)
		{
			StoredCh2VisibleButton.IsEnabled = false;
			StoredCh2ClearButton.IsEnabled = false;
			ToolTipStoredCh2.IsEnabled = false;
			ToolTipStoredCh2.Visibility = Visibility.Hidden;
		}
		else
		{
			bool hasValues = ScopeCtl.StoredCh2Points.HasValues;
			StoredCh2VisibleButton.IsEnabled = hasValues;
			StoredCh2ClearButton.IsEnabled = hasValues;
			ToolTipStoredCh2.IsEnabled = hasValues;
			ToolTipStoredCh2.Visibility = (hasValues ? Visibility.Visible : Visibility.Hidden);
		}
	}

	private void PlotPoint(object sender, EventArgs e)
	{
		if (sender is IDataAcqPoint value && e is DataAcquisitionPointEventArgs dataAcquisitionPointEventArgs)
		{
			try
			{
				base.Dispatcher.InvokeAsync(delegate
				{
					ScopeCtl.PlotPoints(value, dataAcquisitionPointEventArgs.Trigger);
				}, System.Windows.Threading.DispatcherPriority.Loaded, m_cancellationToken);
			}
			catch (OperationCanceledException)
			{
			}
		}
	}

	private void Zoom_RangeHistoryChanged(object sender, HistoryChangedEventArgs e)
	{
		bool? sameInitialScale = ScopeCtl.SameInitialZoomScaleXAxis(e.NewRanges);
		bool? zoomed = ((!sameInitialScale.HasValue) ? ((bool?)null) : new bool?(!sameInitialScale.GetValueOrDefault()));
		bool canUndo = ScopeCtl.CanUndoZoom();
		if (zoomed.HasValue)
		{
			((System.Windows.Controls.Control)TimeBaseBox).BorderBrush = (zoomed.Value & canUndo ? Brushes.Red : ((SolidColorBrush)new BrushConverter().ConvertFrom("#999999")));
			((FrameworkElement)TimeBaseBox).ToolTip = (zoomed.Value & canUndo ? "The current scope view has been zoomed or panned. The displayed\ntimebase may not be accurate due to the level of zooming." : null);
			ZoomLED.State = zoomed.Value & canUndo;
		}
	}

	private void Ch1YAxisScale_PropertyChanged(object sender, EventArgs e)
	{
		double result;
		if (m_scopeVM != null && m_scopeVM.MonAmplitude0 != null && m_scopeVM.MonVar0 != null && double.TryParse(m_scopeVM.MonAmplitude0.Value, NumberStyles.Any, CultureInfo.CurrentCulture, out result))
		{
			base.Dispatcher.InvokeAsync(delegate
			{
				ScopeCtl.LoadScaleChannel1(result);
				string arg = $"{m_scopeVM.MonVar0.Label} ({m_scopeVM.MonAmplitude0.Units})";
				ScopeCtl.SetAxisTitle(ScopeControl.YAxesKeys.YAxis1, "◀ " + arg + " ▶");
				ClearBuffers();
			});
		}
	}

	private void Ch2YAxisScale_PropertyChanged(object sender, EventArgs e)
	{
		double result;
		if (m_scopeVM != null && m_scopeVM.MonAmplitude1 != null && m_scopeVM.MonVar1 != null && double.TryParse(m_scopeVM.MonAmplitude1.Value, NumberStyles.Any, CultureInfo.CurrentCulture, out result))
		{
			base.Dispatcher.InvokeAsync(delegate
			{
				ScopeCtl.LoadScaleChannel2(result);
				string arg = $"{m_scopeVM.MonVar1.Label} ({m_scopeVM.MonAmplitude1.Units})";
				ScopeCtl.SetAxisTitle(ScopeControl.YAxesKeys.YAxis2, "◀ " + arg + " ▶");
				ClearBuffers();
			});
		}
	}

	private void StoreCh1_Click(object sender, RoutedEventArgs e)
	{
		if (m_scopeVM != null && ScopeCtl.StoreChannel1())
		{
			m_scopeVM.UpdateStoredMonAmplitude0();
		}
	}

	private void StoreCh2_Click(object sender, RoutedEventArgs e)
	{
		if (m_scopeVM != null && m_scopeVM.Channel2Enabled && ScopeCtl.StoreChannel2())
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

	private void ClearBuffers()
	{
		try
		{
			if (m_scopeVM != null)
			{
				m_scopeVM.ClearBuffer();
				ScopeCtl.ClearBuffers(includeLiveTrace: true);
			}
		}
		catch (Exception)
		{
		}
	}

	private void ScopeWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if ((e.NewValue is bool && (bool)e.NewValue) && m_legendWasOpen)
		{
			WindowManager.Open.Execute("ScopeLegendWindow");
		}
		else if (m_legendWasOpen = WindowManager.IsOpen("ScopeLegendWindow"))
		{
			WindowManager.Close.Execute("ScopeLegendWindow");
		}
	}

	private void Window_PreviewKeyChanged(object sender, KeyEventArgs e)
	{
		ScopeCtl.ZoomEnabled = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
		e.Handled = e.IsRepeat && m_gestures.Exists((KeyGesture x) => x.Matches(this, e));
	}

	public System.Windows.Input.ICommand ResetZoom => new RelayCommandWrapper(delegate
	{
		if (ScopeCtl != null && ScopeCtl.TriggerMode == TriggerModeEnum.Retrigger)
		{
			ScopeCtl.ResetZoom();
		}
	});

	public string GetScopeData()
	{
		string data = null;
		if (ScopeCtl != null)
		{
			data = ScopeCtl.GetTraceData($"{m_scopeVM?.MonVar0?.Label} ({m_scopeVM?.MonAmplitude0?.Units})", $"{m_scopeVM?.MonVar1?.Label} ({m_scopeVM?.MonAmplitude1?.Units})", m_scopeVM?.Settings.StoredCh1Info?.Label ?? "N/A", m_scopeVM?.Settings.StoredCh2Info?.Label ?? "N/A");
		}
		return data;
	}

	public void SaveScopeData()
	{
		string scopeData;
		if (string.IsNullOrWhiteSpace(scopeData = GetScopeData()))
		{
			MessageBoxParamGroup messageDetails = new MessageBoxParamGroup("No scope data to export. In order to export scope data, the scope should be displayed and data must be displayed on it.", "No Scope Data to Export", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
			MessageBoxWindowCommand.Show(this, messageDetails);
			return;
		}
		string text = string.Empty;
		SaveFileDialog saveFileDialog = new SaveFileDialog
		{
			Filter = "All files (*.*)|*.*",
			DefaultExt = "csv",
			Title = "Save As",
			CreatePrompt = false,
			OverwritePrompt = true,
			RestoreDirectory = true,
			InitialDirectory = string.Empty
		};
		bool? dialogResult = saveFileDialog.ShowDialog();
		if (!(dialogResult == true))
		{
			return;
		}
		try
		{
			new StreamWriter(saveFileDialog.FileName).Close();
		}
		catch (Exception ex)
		{
			MessageBoxParamGroup messageDetails2 = new MessageBoxParamGroup("Error opening file for writing - make sure the file is writable.\n\n" + ex.Message, "Error: Can't access file", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
			MessageBoxWindowCommand.Show(this, messageDetails2);
			return;
		}
		try
		{
			using (StreamWriter streamWriter = new StreamWriter(saveFileDialog.FileName))
			{
				streamWriter.Write(scopeData);
			}
		}
		catch (Exception ex2)
		{
			text = "*** Failed creating scope data file " + saveFileDialog.FileName + " Err.msg: " + ex2.Message + " Trace: " + ex2.StackTrace;
		}
		finally
		{
			if (!string.IsNullOrWhiteSpace(text))
			{
				MessageBoxParamGroup messageDetails3 = new MessageBoxParamGroup("Error: " + text, "Save Scope Data Error", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
				MessageBoxWindowCommand.Show(this, messageDetails3);
			}
		}
	}

	private void ResetCursorsButton_Click(object sender, RoutedEventArgs e)
	{
		ScopeCtl.ResetCursors();
	}

	private void MeasureMoveButton_Click(object sender, RoutedEventArgs e)
	{
		if (!ScopeCtl.MeasureMove())
		{
			MeasureMoveButton.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FB8383");
			m_measureMoveTimer.Start();
		}
	}

	private void VerticalCursorsLiveGroupBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if (Equals(e.NewValue, false) && ExpanderCursorsXLive != null)
		{
			ExpanderCursorsXLive.IsExpanded = false;
		}
	}

	private void VerticalCursorsStoredGroupBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if (Equals(e.NewValue, false) && ExpanderCursorsXStored != null)
		{
			ExpanderCursorsXStored.IsExpanded = false;
		}
	}

	private void HorizontalCursorsLiveGroupBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if (Equals(e.NewValue, false) && ExpanderCursorsYLive != null)
		{
			ExpanderCursorsYLive.IsExpanded = false;
		}
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "5.0.17.0")]
	public void InitializeComponent()
	{
		if (_contentLoaded)
		{
			return;
		}
		_contentLoaded = true;
		Uri resourceLocator = new Uri("/ClearView 3.0;V3.2.0.16;component/scope/scopewindow.xaml", UriKind.Relative);
		System.Windows.Application.LoadComponent(this, resourceLocator);
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "5.0.17.0")]
	internal Delegate _CreateDelegate(Type delegateType, string handler)
	{
		return Delegate.CreateDelegate(delegateType, this, handler);
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "5.0.17.0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
	{
		switch (connectionId)
		{
		case 1:
			ScopeCtl = (ScopeControl)target;
			break;
		case 2:
			TimeBaseBox = (PageableTextBox)target;
			break;
		case 3:
			ScopeVarCh1 = (ComboBoxNoF4)target;
			break;
		case 4:
			ScaleBoxCh1 = (ParamEditableNoLabelControl)target;
			break;
		case 5:
			ToolTipStoredCh1 = (CustomToolTip)target;
			break;
		case 6:
			StoredCh1SaveButton = (System.Windows.Controls.Button)target;
			((System.Windows.Controls.Primitives.ButtonBase)StoredCh1SaveButton).Click += StoreCh1_Click;
			break;
		case 7:
			StoredCh1VisibleButton = (System.Windows.Controls.Button)target;
			((System.Windows.Controls.Primitives.ButtonBase)StoredCh1VisibleButton).Click += ShowStoredCh1_Click;
			break;
		case 8:
			StoredCh1ClearButton = (System.Windows.Controls.Button)target;
			((System.Windows.Controls.Primitives.ButtonBase)StoredCh1ClearButton).Click += ClearStoredCh1_Click;
			break;
		case 9:
			ScopeVarCh2 = (ComboBoxNoF4)target;
			break;
		case 10:
			ScaleBoxCh2 = (ParamEditableNoLabelControl)target;
			break;
		case 11:
			ToolTipStoredCh2 = (CustomToolTip)target;
			break;
		case 12:
			StoredCh2SaveButton = (System.Windows.Controls.Button)target;
			((System.Windows.Controls.Primitives.ButtonBase)StoredCh2SaveButton).Click += StoreCh2_Click;
			break;
		case 13:
			StoredCh2VisibleButton = (System.Windows.Controls.Button)target;
			((System.Windows.Controls.Primitives.ButtonBase)StoredCh2VisibleButton).Click += ShowStoredCh2_Click;
			break;
		case 14:
			StoredCh2ClearButton = (System.Windows.Controls.Button)target;
			((System.Windows.Controls.Primitives.ButtonBase)StoredCh2ClearButton).Click += ClearStoredCh2_Click;
			break;
		case 15:
			ZoomLED = (LedControl)target;
			break;
		case 16:
			CursorsGroupbox = (System.Windows.Controls.GroupBox)target;
			break;
		case 17:
			ResetCursorsButton = (System.Windows.Controls.Button)target;
			((System.Windows.Controls.Primitives.ButtonBase)ResetCursorsButton).Click += ResetCursorsButton_Click;
			break;
		case 18:
			MeasureMoveButton = (System.Windows.Controls.Button)target;
			((System.Windows.Controls.Primitives.ButtonBase)MeasureMoveButton).Click += MeasureMoveButton_Click;
			break;
		case 19:
			((System.Windows.UIElement)(System.Windows.Controls.GroupBox)target).IsEnabledChanged += VerticalCursorsLiveGroupBox_IsEnabledChanged;
			break;
		case 20:
			ExpanderCursorsXLive = (System.Windows.Controls.Expander)target;
			break;
		case 21:
			((System.Windows.UIElement)(System.Windows.Controls.GroupBox)target).IsEnabledChanged += VerticalCursorsStoredGroupBox_IsEnabledChanged;
			break;
		case 22:
			ExpanderCursorsXStored = (System.Windows.Controls.Expander)target;
			break;
		case 23:
			((System.Windows.UIElement)(System.Windows.Controls.GroupBox)target).IsEnabledChanged += HorizontalCursorsLiveGroupBox_IsEnabledChanged;
			break;
		case 24:
			ExpanderCursorsYLive = (System.Windows.Controls.Expander)target;
			break;
		case 25:
			IoAStateOutput = (System.Windows.Controls.RadioButton)target;
			break;
		case 26:
			IoBStateOutput = (System.Windows.Controls.RadioButton)target;
			break;
		default:
			_contentLoaded = true;
			break;
		}
	}

	private void AddMonVarHotkey(ScopeVariableInfo info, ushort channel, ModifierKeys modifier)
	{
		if (info.Hotkey.HasValue)
		{
			KeyBinding keyBinding = new KeyBinding();
			BindingOperations.SetBinding(keyBinding, InputBinding.CommandProperty, new Binding
			{
				Path = new PropertyPath("SetMonVar", Array.Empty<object>()),
				Source = m_scopeVM
			});
			keyBinding.CommandParameter = new ushort[2] { channel, (ushort)info.Variable };
			KeyGesture item = new KeyGesture(info.Hotkey.Value, modifier);
			m_gestures.Add(item);
			keyBinding.Gesture = item;
			base.InputBindings.Add(keyBinding);
		}
	}
}
