/*
 * Code-behind for the main application window. It handles the window's own lifetime, menu handlers
 * and keyboard shortcuts. The constructor wires event handlers that react to the MainWindowVM
 * supplied as DataContext. These handlers reopen a persisted scope window on first connection,
 * offer the tuning alert, toggle expert mode and flash the access-level menu item. On close, every
 * subwindow is shut through its static command and each handler attached here is detached. The
 * support-package handler screenshots every visible window and passes the images, plus any scope
 * data, to SupportPackageVM.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Syraren.Applications.ClearView.View.Properties;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Utilities.MvvmToolKit;
using ConfigurationFileVM = Syraren.Applications.ClearView.ViewModel.ConfigurationFileVM;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.View
{
    public partial class MainWindow : PersistedLocationWindow
    {
        /// <summary>
        /// Becomes true the first time a connected view model is seen. Until then, a data-context
        /// change may reopen the scope window. After that, each change only records whether the
        /// scope window is open.
        /// </summary>
        private bool m_initialConnect;

        #region Construction
        /// <summary>
        /// Handlers are attached in a fixed order: Closing, Loaded, then DataContextChanged. The
        /// Loaded handler later adds its own DataContextChanged subscription, and CloseSubforms
        /// removes both.
        /// </summary>
        public MainWindow()
        {
            // Counts processes with this process's name, including this one, so a count above one
            // means another copy is running.
            VerifySingleInstance();

            MessageBoxWindowCommand.WaitForMessageBox();

            InitializeComponent();

            // Clears any application-wide cursor override, such as a wait cursor left from
            // startup, so the window's own arrow cursor shows.
            Mouse.OverrideCursor = null;
            Cursor = Cursors.Arrow;

            Closing += CloseSubforms;

            Loaded += ShowClearPathTuningAlert_Loaded;

            
            DataContextChanged += DataContextChanged_LoadPersistedWindows;

            // WPF does not apply an implicit style keyed on Window to derived window types, so the
            // Window style is looked up and assigned explicitly.
            Style = (Style)FindResource(typeof(Window));

            // Only runs when DataContext is already set at this point. It hands the view model
            // delegates so it can show, and wait for, message boxes owned by this window.
            if (DataContext is MainWindowVM mainVM)
            {
                mainVM.UpdateShowMessageBoxVM(ShowMessageBox);
                mainVM.UpdateWaitForMessageBoxVM(MessageBoxWindowCommand.WaitForMessageBox);
            }

            // Expert-mode toggle. When expert mode is on, it is switched off. When it is off, the
            // user must accept a damage warning whose default answer is Cancel.
            PhoneSupportCommand = new RelayCommand(() =>
            {
                // Reads DataContext through the dispatcher because a dependency property may only
                // be read on the window's thread.
                var dataContext = Dispatcher.Invoke(() => DataContext);

                if (!(dataContext is MainWindowVM viewModel))
                    return;

                if (viewModel.ExpertEnabled)
                {
                    viewModel.ExpertEnabled = false;

                    // Re-reads the property after the assignment, so the expert windows close only
                    // when the view model actually accepted being switched off.
                    if (!viewModel.ExpertEnabled)
                    {
                        TuningSetupWindowCommand.Close.Execute(this);
                        TechSupportWindowCommand.Close.Execute(this);
                    }
                }
                else
                {
                    var result = MessageBoxWindowCommand.Show(this,
                        new MessageBoxParamGroup(
                            "CAUTION: This page can change parameters that when misapplied may result in damage to your motor." +
                            "\n\nUse this page only under the direction of a Technical Support person." +
                            "\n\n\nPress CANCEL if you are unsure of what to do.",
                            "Damage Warning", MessageBoxButton.OKCancel, MessageBoxImage.Information,
                            MessageBoxResult.Cancel));

                    // Any answer other than OK, including closing the dialog, leaves expert mode
                    // off.
                    viewModel.ExpertEnabled = result == MessageBoxResult.OK;

                    // The tuning setup window opens only when expert mode was granted and the
                    // motor is supported. Granting expert mode on an unsupported motor leaves the
                    // flag set without opening anything.
                    if (viewModel.ExpertEnabled && viewModel.MotorSupported)
                    {
                        TuningSetupWindowCommand.Open.Execute(this);
                    }
                }
            });

            // Binds Ctrl+Shift+P (PhoneSupportGesture) to the expert toggle for the whole window.
            InputBindings.Add(new KeyBinding(PhoneSupportCommand, PhoneSupportGesture));

            // At 250 ms per tick, the six-tick flash sequence in AccessLevelFlashTimer_Tick lasts
            // 1.5 s.
            m_accessLevelFlashTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);

            // Clicks on the main content or the status bar are routed to the handler that flashes
            // the access-level menu item.
            ContentPresenter.MouseLeftButtonDown += MouseLeftButtonDown_MainUiInMonitorMode;
            StatusControl.MouseLeftButtonDown += MouseLeftButtonDown_MainUiInMonitorMode;
        }

        /// <summary>
        /// Starts the access-level flash only for a connected EtherCAT node whose access level is
        /// ACCESS_LEVEL_CFG_ITSELF_AND_MOTOR. The IsEnabled check prevents a second Tick
        /// subscription while a flash is running; AccessLevelFlashTimer_Tick removes the
        /// subscription when it finishes.
        /// </summary>
        private void MouseLeftButtonDown_MainUiInMonitorMode(object sender, MouseButtonEventArgs e)
        {
            var dataContext = Dispatcher.Invoke(() => DataContext);

            if (dataContext is MainWindowVM viewModel)
            {
                if (viewModel.IsConnected && viewModel.IsEtherCat &&
                    viewModel.AccessLevelMenuVM != null &&
                    viewModel.AccessLevelMenuVM.AccessLevel == cliNodeAccessLevel.ACCESS_LEVEL_CFG_ITSELF_AND_MOTOR &&
                    !m_accessLevelFlashTimer.IsEnabled)
                {
                    m_accessLevelFlashTimer.Tick += AccessLevelFlashTimer_Tick;
                    m_accessLevelFlashTimer.Start();
                }
                
            }
        }

        /// <summary>
        /// Alternates the menu item's background on each tick, driven by m_flashcount. Ticks 0, 2
        /// and 4 paint the opaque colour and ticks 1, 3 and 5 paint the transparent one, which
        /// gives three flashes. On tick 6 the timer stops and unsubscribes, the count resets to 0,
        /// and the background is left transparent.
        /// </summary>
        private void AccessLevelFlashTimer_Tick(object sender, EventArgs e)
        {
            if (m_flashcount == 6)
            {
                m_accessLevelFlashTimer.Stop();
                m_accessLevelFlashTimer.Tick -= AccessLevelFlashTimer_Tick;
                m_flashcount = 0;
                AccessLevelMenuItem.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00FFFFFF");
            }
            else if (m_flashcount % 2 == 1)
            {
                AccessLevelMenuItem.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00FFFFFF");
            }
            else
            {
                AccessLevelMenuItem.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF00");
            }
            m_flashcount++;
        }

        private void VerifySingleInstance()
        {
            // If another copy is running, the user is told and application shutdown is requested.
            // DefaultDesktopOnly shows the box even though no window is up yet.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                MessageBox.Show("You already have an instance of ClearView running.", "ClearView", MessageBoxButton.OK,
                    MessageBoxImage.None, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Runs once the native window handle exists, which the Win32Helper call needs.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            Win32Helper.AddModalFlicker(this);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            Win32Helper.ActivateWindow(this);
        }

        /// <summary>
        /// Passed to the view model as its message-box callback, so dialogs it raises are owned by
        /// this window.
        /// </summary>
        public MessageBoxResult ShowMessageBox(MessageBoxParamGroup paramGroup)
        {
            return MessageBoxWindowCommand.Show(this, paramGroup);
        }

        #endregion

        #region Closing

        /// <summary>
        /// Closing handler. It shuts every subwindow through its static command, saves the
        /// scope-open flag for the next session and detaches this window's handlers and timer. It
        /// removes itself first, so it runs at most once.
        /// </summary>
        private void CloseSubforms(object sender, CancelEventArgs e)
        {
            Closing -= CloseSubforms;

            FineTuningWindowCommand.Close.Execute(this);
            TechSupportWindowCommand.Close.Execute(this);
            EcReportWindowCommand.Close.Execute(this);
            EcEepromWindowCommand.Close.Execute(this);
            TuningSetupWindowCommand.Close.Execute(this);
            PollingStatisticsWindowCommand.Close.Execute(this);

            // Read before ScopeWindowCommand.Close runs, so the saved value reflects whether the
            // scope was open while the main window was still up.
            App.Instance.WindowLocations.ScopeWindowOpen = ScopeWindowCommand.WindowOpen;
            ScopeWindowCommand.Close.Execute(this);

            ScopeLegendWindowCommand.Close.Execute(this);
            MessagesWindowCommand.Close.Execute(this);
            ConfigWindowCommand.Close.Execute(this);
            HomingWindowCommand.Close.Execute(this);
            EcHomingWindowCommand.Close.Execute(this);
            MicroLoopSetupWindowCommand.Close.Execute(this);
            EcParamEditorWindowCommand.Close.Execute(this);
            ClearPathTuningAlertWindowCommand.Close.Execute(this);
            AutoTuneWizardCommand.Close.Execute(this);
            AutoTuneDebugCommand.Close.Execute(this);
            AccuracyEnhancementWindowCommand.Close.Execute(this);
            ROSetupWindowCommand.Close.Execute(this);
            MotorPairingWindowCommand.Close.Execute(this);
            EcDisableAndStopOptionsCommand.Close.Execute(this);
            PowerTemperatureSettingsCommand.Close.Execute(this);
            FlashWindowCommand.Close.Execute(this);
            EcLimitSwitchWindowCommand.Close.Execute(this);
            MoveFoldbackWindowCommand.Close.Execute(this);
            FollowingErrorCommand.Close.Execute(this);
            FactorySetupShipOutWindowCommand.Close.Execute(this);
            MultiCommandToolWindowCommand.Close.Execute(this);
            EcTorqueLimitWindowCommand.Close.Execute(this);
            TouchProbeCommand.Close.Execute(this);
            MessageBoxWindowCommand.Close.Execute(this);

            // Removing a handler that was never added does nothing. This is safe if the window
            // closes before Loaded attached ShowClearPathTuningAlert.
            DataContextChanged -= ShowClearPathTuningAlert;
            DataContextChanged -= DataContextChanged_LoadPersistedWindows;
            ((IDisposable)PhoneSupportCommand).Dispose();

            ContentPresenter.MouseLeftButtonDown -= MouseLeftButtonDown_MainUiInMonitorMode;
            StatusControl.MouseLeftButtonDown -= MouseLeftButtonDown_MainUiInMonitorMode;

            m_accessLevelFlashTimer.Stop();
            m_accessLevelFlashTimer.Tick -= AccessLevelFlashTimer_Tick;
        }
        /// <summary>
        /// On the first change that arrives with a connected view model, the scope window is
        /// reopened if it was open in the last session, is not already open, and the motor is
        /// supported. Before that first connection nothing happens. After it, each change stores
        /// the current scope state, and an unsupported motor is stored as closed.
        /// </summary>
        private void DataContextChanged_LoadPersistedWindows(object sender, DependencyPropertyChangedEventArgs e)
        {
            var dataContext = Dispatcher.Invoke(() => DataContext);
            if (!(dataContext is MainWindowVM viewModel))
                return;

            if (!m_initialConnect && viewModel.IsConnected)
            {
                m_initialConnect = true;
                if (App.Instance.WindowLocations.ScopeWindowOpen && !ScopeWindowCommand.WindowOpen &&
                    viewModel.MotorSupported)
                {
                    ScopeWindowCommand.Open.Execute(this);
                }
            }
            else if (m_initialConnect)
            {
                if (viewModel.MotorSupported)
                    App.Instance.WindowLocations.ScopeWindowOpen = ScopeWindowCommand.WindowOpen;
                else
                    App.Instance.WindowLocations.ScopeWindowOpen = false;
            }
        }

        #endregion
        #region Commands

        /// <summary>
        /// Ctrl+Q. ExitGestureText is its display string for the menu.
        /// </summary>
        public static KeyGesture ExitGesture { get; } = new KeyGesture(Key.Q, ModifierKeys.Control);
        public static string ExitGestureText { get; } = new KeyGestureConverter().ConvertToString(ExitGesture);
        public static IRelayCommand Exit { get; } = new RelayCommand(() => Application.Current.Shutdown());
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Exit.Execute(this);
        }
        
        public static KeyGesture PhoneSupportGesture { get; } = new KeyGesture(Key.P, ModifierKeys.Control | ModifierKeys.Shift);
        public IRelayCommand PhoneSupportCommand { get; }

        /// <summary>
        /// Runs once on Loaded. It checks for the tuning alert immediately, then subscribes so each
        /// later DataContext change checks again.
        /// </summary>
        private void ShowClearPathTuningAlert_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= ShowClearPathTuningAlert_Loaded;
            ShowClearPathTuningAlert(this, new DependencyPropertyChangedEventArgs());
            DataContextChanged += ShowClearPathTuningAlert;
        }

        /// <summary>
        /// Counts ticks of the current access-level flash, from 0 up to 6.
        /// </summary>
        private int m_flashcount;

        private readonly DispatcherTimer m_accessLevelFlashTimer = new DispatcherTimer();

        /// <summary>
        /// Offers the tuning alert as a modal dialog. The check is queued at ContextIdle so it runs
        /// after pending layout and rendering.
        /// </summary>
        private void ShowClearPathTuningAlert(object sender, DependencyPropertyChangedEventArgs e)
        {
            var dataContext = Dispatcher.Invoke(() => DataContext);

            if (!(dataContext is MainWindowVM mainVM))
                return;

            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                // Every condition must hold: the node is connected and not MicroLoop, the firmware
                // is valid, the "don't ask" setting exists and is false, the motor is supported,
                // and no flash or alert window is already open. The last two checks prevent
                // stacking dialogs.
                if (mainVM.IsConnected && !mainVM.IsMicroLoop && mainVM.FirmwareManager.FwValid &&
                    mainVM.DontAskAboutLoad != null &&
                    !mainVM.DontAskAboutLoad.ValueBool && !Application.Current.Windows.OfType<FlashWindow>().Any() &&
                    !Application.Current.Windows.OfType<ClearPathTuningAlertWindow>().Any() &&
                    mainVM.MotorSupported)
                {
                    ClearPathTuningAlertWindowCommand.OpenModal.Execute(this);
                }
            }));
        }

        /// <summary>
        /// Each of these handlers opens a resource string through the shell, so its default handler
        /// (browser or viewer) decides how it opens.
        /// </summary>
        private void AutoTuneVideo_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = Properties.Resources.AutoTuneVideo, UseShellExecute = true
            });
        }

        private void TuningATwoMotorAxis_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo{
                FileName = Properties.Resources.TuningTwoMotorAxis, UseShellExecute = true
            });
        }

        /// <summary>
        /// Opens the SDK reference help file from a Resources folder next to the running assembly.
        /// It throws if the assembly's directory cannot be determined.
        /// </summary>
        private void SDKHelp_Click(object sender, RoutedEventArgs e)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            var executingAssemblyLocation = executingAssembly.Location;
            var executingAssemblyDir = Path.GetDirectoryName(executingAssemblyLocation);
            if (string.IsNullOrEmpty(executingAssemblyDir))
                throw new Exception("Could not find the directory path of the executing assembly for " +
                                    executingAssemblyLocation);

            var path = Path.Combine(executingAssemblyDir, "Resources", "S-FoundationRef.chm");
            var process = new Process
                {StartInfo = new ProcessStartInfo(path) {UseShellExecute = true}};
            process.Start();
        }

        /// <summary>
        /// Picks the manual by product. AC Green takes precedence over EtherCAT, and anything else,
        /// including a missing view model, gets the ClearPath manual.
        /// </summary>
        private void SystemManual_Click(object sender, RoutedEventArgs e)
        {
            var path = Properties.Resources.ClearPathManual;

            if (DataContext is MainWindowVM mainWindowVM)
            {
                if (mainWindowVM.IsACGreen)
                {
                    path = Properties.Resources.ACGreenManual;
                }
                else if (mainWindowVM.IsEtherCat)
                {
                    path = Properties.Resources.ClearPathECManual;
                }


            }

            Process.Start(new ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = true
            });
        }

        private void SoftwareHelp_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = Properties.Resources.ClearPathECSoftwareReference,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Forces a full collection and then waits for finalizers to finish.
        /// </summary>
        private void RunGC_Click(object sender, RoutedEventArgs e)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private void GettingStartedAndDiagnosticTools_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = Properties.Resources.GettingStartedAndDiagnosticTools, UseShellExecute = true
            });
        }

        private void TekTipsVideos_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = Properties.Resources.TekTipsVideos, UseShellExecute = true
            });
        }

        private void GStopCommandTuning_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = Properties.Resources.GStopCommandTuning, UseShellExecute = true
            });
        }

        /// <summary>
        /// Each window with a non-zero width is captured, keyed by a file name made from a
        /// timestamp prefix and the window's type name. A repeated type gets a numbered suffix, for
        /// example "…_ScopeWindow.bmp" and then "…_ScopeWindow (1).bmp". The numbering restarts at
        /// 1 for each window, so the loop finds the first free name.
        /// </summary>
        private void CreateSupportPackageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var sessionPrefix = DateTime.Now.ToString("yyyy_MM_dd_HHmmss_");
            IDictionary<string, BmpBitmapEncoder> windowImages = new Dictionary<string, BmpBitmapEncoder>();
            foreach (var window in Application.Current.Windows.OfType<Window>()
                .Where(w => w.ActualWidth > 0))
            {
                var fileNameFormat = sessionPrefix + window.GetType().Name + "{0}.bmp";

                // ReSharper disable once AssignNullToNotNullAttribute
                var filename = string.Format(fileNameFormat, string.Empty);
                var nextDupNum = 1;
                while (windowImages.ContainsKey(filename))
                {
                    filename = string.Format(fileNameFormat, string.Format(" ({0})", nextDupNum++));
                }

                // The capture runs on the window's own dispatcher, because a visual may only be
                // rendered on its owning thread.
                window.Dispatcher.Invoke(() => windowImages.Add(filename, GetWindowScreenShot(window)));
            }

            string scopeData = null;
            // Scope data is included only when the scope window is open; otherwise null is passed.
            if (ScopeWindowCommand.WindowOpen && ScopeWindowCommand.Window != null)
                scopeData = ScopeWindowCommand.Window.GetScopeData();

            new SupportPackageVM(windowImages, scopeData).GenerateSupportPackage();
        }

        /// <summary>
        /// Renders the window into a bitmap at 96 DPI, so pixel size equals the window's
        /// device-independent size, with fractions truncated. Painting a rectangle with a
        /// VisualBrush draws the window's content from the origin.
        /// </summary>
        private BmpBitmapEncoder GetWindowScreenShot(Window window)
        {
            var width = (int)window.ActualWidth;
            var height = (int)window.ActualHeight;

            RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);

            VisualBrush sourceBrush = new VisualBrush(window as Visual);

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawRectangle(sourceBrush, null, new Rect(new Point(0, 0), new Point(width, height)));
            }

            bmp.Render(drawingVisual);

            var screenShot = new BmpBitmapEncoder();
            screenShot.Frames.Add(BitmapFrame.Create(bmp));

            return screenShot;
        }
        #endregion

        private void PersistedLocationWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marks auto-repeated presses of the listed shortcuts as handled, so holding a key
            // fires the command once instead of repeatedly. The first press, and any other key,
            // passes through.
            e.Handled = e.IsRepeat && (
                            ConfigWindowCommand.Gesture.Matches(this, e) ||
                            MessagesWindowCommand.Gesture.Matches(this, e) ||
                            ConfigurationFileVM.LoadPromptGesture.Matches(this, e) ||
                            ConfigurationFileVM.SavePromptGesture.Matches(this, e) ||
                            PositionZero.PromptGesture.Matches(this, e) ||
                            EStopAll.PromptGesture.Matches(this, e) ||
                            ExceptionsClearAll.PromptGesture.Matches(this, e) ||
                            EnableAll.PromptGesture.Matches(this, e) ||
                            DisableAll.PromptGesture.Matches(this, e) ||
                            ResetNode.PromptGesture.Matches(this, e) ||
                            ResetNet.PromptGesture.Matches(this, e) ||
                            StopStatusClear.PromptGesture.Matches(this, e) ||
                            ExitGesture.Matches(this, e) ||
                            PhoneSupportGesture.Matches(this, e)
                        );
        }
    }
    /// <summary>
    /// Static access to the About splash window, exposing its gesture and open and close commands
    /// from a single WindowManager.
    /// </summary>
    public static class AboutSplashCommand
    {
        private static readonly WindowManager<AboutSplash> WindowManager = new WindowManager<AboutSplash>();

        public static InputGesture Gesture => WindowManager.Gesture;
        public static string GestureText => WindowManager.GestureText;
        public static ICommand Open => WindowManager.Open;
        public static ICommand OpenModal => WindowManager.OpenModal;
        public static ICommand Close => WindowManager.Close;
    }
}
