/*
 * Runs the main window: the constructor sets the Win32 class background brush, wires window events
 * and shortcuts, then registers every window type from the resource assembly with the shared
 * WindowManager so other windows can be opened by class name. Most behavior depends on the
 * MainWindowVM DataContext. Its changes reopen a remembered scope window and show a modal alert.
 * Clicks in Monitor access level start a short flash timer. The expert shortcut toggles a tuning
 * window behind a damage warning. Menu handlers open documents through the shell, the
 * support-package handler screenshots every visible window, and closing saves the scope-window
 * state and detaches handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.View.Properties;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Controls.Scope;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    public partial class MainWindow
    {
        /// <summary>
        /// Two exports for replacing a window-class value; SetClassLong picks the 32-bit one or the
        /// pointer-sized one by process bitness.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetClassLong")]
        private static extern uint SetClassLongPtr32(IntPtr hWnd, int nIndex, uint dwNewLong);
        [DllImport("User32.dll", EntryPoint = "SetClassLongPtr")]
        private static extern IntPtr SetClassLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// Toggles expert mode; built in the constructor and bound to PhoneSupportGesture,
        /// Ctrl+Shift+P.
        /// </summary>
        public IRelayCommand PhoneSupportCommand { get; }
        /// <summary>
        /// Shared singleton through which windows are opened, closed and queried by the class-name
        /// strings registered in RegisterWindows.
        /// </summary>
        public WindowManager WindowManager { get; } = WindowManager.Instance;

        /// <summary>
        /// Win32 class index of the background brush, and the system color index passed to
        /// GetSysColorBrush.
        /// </summary>
        private const int GCL_HBRBACKGROUND = -10;
        private const int COLOR_WINDOW = 5;
        /// <summary>
        /// False until the first DataContext change that brings a connected VM; before that the
        /// remembered scope window may be reopened, after it each change records whether the scope
        /// window is open.
        /// </summary>
        private bool m_initialConnect = false;
        /// <summary>
        /// Drives the access-level flash; its 250 ms interval is set in the constructor and its
        /// Tick handler is attached only while a flash runs.
        /// </summary>
        private readonly DispatcherTimer m_accessLevelFlashTimer = new DispatcherTimer();
        /// <summary>
        /// Counts flash ticks from 0 to 6 and is reset to 0 when the timer stops.
        /// </summary>
        private int m_flashcount;

        [DllImport("user32.dll", EntryPoint = "GetSysColorBrush")]
        private static extern IntPtr GetSysColorBrush(int nIndex);
        public MainWindow()
        {
            MessageBoxWindowCommand.WaitForMessageBox();
            InitializeComponent();


            // EnsureHandle creates the HWND before the window is shown, so the class brush Windows
            // uses to erase the background is set to the system window color before WPF paints
            // anything.
            MainWindow.SetClassLong(new WindowInteropHelper(this).EnsureHandle(), GCL_HBRBACKGROUND, GetSysColorBrush(COLOR_WINDOW));

            Mouse.OverrideCursor = null;
            Cursor = Cursors.Arrow;

            // Closing tears everything down, Loaded shows the alert once and then hands over to
            // DataContextChanged, and DataContextChanged also restores the scope window.
            Closing += CloseSubforms;
            Loaded += ShowClearPathTuningAlert_Loaded;
            DataContextChanged += DataContextChanged_LoadPersistedWindows;

            // Implicit styles apply only to the exact type they are keyed to, so a Window subclass
            // has to load the Window style explicitly.
            Style = (Style)FindResource(typeof(Window));

            // Gives the VM layer static callbacks for showing and waiting on message boxes, but
            // only if a MainWindowVM is already the DataContext at this point.
            if (DataContext is MainWindowVM)
            {
                MainWindowVM.UpdateShowMessageBoxVM(ShowMessageBox);
                MainWindowVM.UpdateWaitForMessageBoxVM(MessageBoxWindowCommand.WaitForMessageBox);
            }

            PhoneSupportCommand = new RelayCommandWrapper(() =>
            {
                object dataContext = null;
                // Reads DataContext through the dispatcher so the command also works when invoked
                // off the UI thread; on the UI thread Invoke runs the delegate at once.
                Dispatcher.Invoke(() => dataContext = DataContext);
                if (!(dataContext is MainWindowVM mainVM))
                {
                    return;
                }

                // turn off expert mode if it's enabled
                if (mainVM.ExpertEnabled)
                {
                    // When expert mode is on, the shortcut only turns it off and closes both
                    // expert windows, with no prompt.
                    mainVM.ExpertEnabled = false;
                    // close the tuningSetupWindow
                    WindowManager.Close.Execute("TuningSetupWindow");
                    // close the techSupport window
                    WindowManager.Close.Execute("TechSupportWindow");
                    return;
                }

                // expert mode isn't turned on, ask user 
                MessageBoxResult result = MessageBoxWindowCommand.Show
                (
                    this,
                    new MessageBoxParamGroup
                    (
                        "CAUTION: This page can change parameters that when misapplied may result in damage to your motor.\n\nUse this page only under the direction of a Technical Support person.\n\n\nPress CANCEL if you are unsure of what to do.",
                        "Damage Warning",
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Information,
                        MessageBoxResult.Cancel
                    )
                );
                // Any result other than OK leaves expert mode off.
                mainVM.ExpertEnabled = result == MessageBoxResult.OK;

                // if expert mode turned on open tuning page if platform supports it
                if (!mainVM.ExpertEnabled || !mainVM.NodeSupported || mainVM.IsIpHub)
                {
                    return;
                }
                WindowManager.Open.Execute("TuningSetupWindow");
            });
            InputBindings.Add(new KeyBinding(PhoneSupportCommand, PhoneSupportGesture));

            // The flash changes color on six ticks and stops on the seventh, so a flash lasts
            // about 1.75 s.
            m_accessLevelFlashTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);

            // Each status-bar child is subscribed on its own, so clicks on the content area or on
            // any status child run the monitor-mode check.
            ContentPresenter.MouseLeftButtonDown += MouseLeftButtonDown_MainUiInMonitorMode;
            for (int i = 0; i < StatusControl.Children.Count; i++)
            {
                StatusControl.Children[i].MouseLeftButtonDown += MouseLeftButtonDown_MainUiInMonitorMode;
            }

            this.RegisterWindows();
        }

        /// <summary>
        /// When IntPtr.Size is 8 the pointer-sized export is called directly; otherwise the value
        /// is cut to 32 bits with ToInt32, and the returned uint is widened back through long.
        /// </summary>
        public static IntPtr SetClassLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            return IntPtr.Size > 4 ? SetClassLongPtr64(hWnd, nIndex, dwNewLong) : new IntPtr(unchecked((long)SetClassLongPtr32(hWnd, nIndex, unchecked((uint)dwNewLong.ToInt32()))));
        }

        /// <summary>
        /// Starts the flash only for a connected node where IsEtherCat or IsScIp is true, the
        /// access level is Monitor and the click did not come from an EcStatusControl; IsEnabled
        /// keeps a running flash from being restarted or its handler attached twice.
        /// </summary>
        private void MouseLeftButtonDown_MainUiInMonitorMode(object sender, MouseButtonEventArgs e)
        {
            object dataContext = null;
            Dispatcher.Invoke(() => dataContext = DataContext);
            if (dataContext is MainWindowVM { IsConnected: true } mainWindowVM)
            {
                if (mainWindowVM.IsEtherCat || mainWindowVM.IsScIp)
                {
                    if (mainWindowVM.AccessLevelMenuVM != null)
                    {
                        if (mainWindowVM.AccessLevelMenuVM.AccessLevel == cliNodeAccessLevel.READ_ONLY &&
                            !m_accessLevelFlashTimer.IsEnabled && !(sender is EcStatusControl))
                        {
                            m_accessLevelFlashTimer.Tick += AccessLevelFlashTimer_Tick;
                            m_accessLevelFlashTimer.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Trace: counts 0, 2 and 4 apply the brush in the else branch, counts 1, 3 and 5 the one
        /// in the odd branch, and the tick at count 6 stops the timer, detaches the handler and
        /// resets the count.
        /// </summary>
        private void AccessLevelFlashTimer_Tick(object sender, EventArgs e)
        {
            if (m_flashcount == 6)
            {
                m_accessLevelFlashTimer.Stop();
                m_accessLevelFlashTimer.Tick -= AccessLevelFlashTimer_Tick;
                m_flashcount = 0;
                return;
            }
            if ((m_flashcount % 2) == 1) // odd
            {
                // Colors change only while the level is still Monitor; if the level changes
                // mid-flash the ticks keep counting without recoloring.
                if (DataContext is MainWindowVM mainWindowVM && mainWindowVM.AccessLevelMenuVM != null)
                {
                    if (mainWindowVM.AccessLevelMenuVM.AccessLevel == cliNodeAccessLevel.READ_ONLY)
                    {
                        var brush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#F7F75E"));
                        // A frozen brush cannot change and can be used from any thread, which lets
                        // the VM hand it to bindings.
                        brush?.Freeze();
                        mainWindowVM.AccessLevelMenuVM.DisplayColor = brush;
                    }
                }
            }
            else
            {
                if (DataContext is MainWindowVM mainWindowVM && mainWindowVM.AccessLevelMenuVM != null)
                {
                    if(mainWindowVM.AccessLevelMenuVM.AccessLevel == cliNodeAccessLevel.READ_ONLY)
                    {
                        var brush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#F0F0F0"));
                        brush?.Freeze();
                        mainWindowVM.AccessLevelMenuVM.DisplayColor = brush;
                    }
                }
            }
            m_flashcount++;
        }

        /// <summary>
        /// Only types whose direct base is Window or PersistedLocationWindow are registered, keyed
        /// by Type.Name; that short name is the string that Open, Close and IsOpen receive
        /// throughout this file.
        /// </summary>
        private void RegisterWindows()
        {
            var resAssembly = Application.ResourceAssembly;
            foreach (var type in resAssembly.GetTypes())
            {
                if (type.BaseType == typeof(Window) || type.BaseType == typeof(PersistedLocationWindow))
                {
                    // PersistedLocationWindow itself derives from Window, so it would match the
                    // test above without this exclusion.
                    if (type.Name != "PersistedLocationWindow")
                    {
                        WindowManager.WindowTypes.Add(type.Name, type);
                    }
                }
            }

            // Ctrl+G opens ConfigReportWindow and Ctrl+M opens MessagesWindow, with the window
            // name passed to WindowManager.Open as the command parameter.
            var logKeys = new InputBinding(WindowManager.Open, new KeyGesture(Key.G, ModifierKeys.Control));
            logKeys.CommandParameter = "ConfigReportWindow";
            this.InputBindings.Add(logKeys);

            var msgKeys = new InputBinding(WindowManager.Open, new KeyGesture(Key.M, ModifierKeys.Control));
            msgKeys.CommandParameter = "MessagesWindow";
            this.InputBindings.Add(msgKeys);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // OnSourceInitialized runs once the HWND exists, after the base handling.
            this.AddModalFlicker();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            this.ActivateWindow();
        }

        /// <summary>
        /// Handed to the VM as a delegate, so message boxes raised from view models are owned by
        /// this window.
        /// </summary>
        public MessageBoxResult ShowMessageBox(MessageBoxParamGroup paramGroup) => MessageBoxWindowCommand.Show(this, paramGroup);

        public static KeyGesture ExitGesture { get; } = new KeyGesture(Key.Q, ModifierKeys.Control);
        /// <summary>
        /// Text form of the exit gesture for display, produced by the standard key gesture
        /// converter.
        /// </summary>
        public static string ExitGestureText { get; } = new KeyGestureConverter().ConvertToString(ExitGesture);
        public static IRelayCommand Exit { get; } = new RelayCommandWrapper(() => Application.Current.Shutdown());

        public static KeyGesture PhoneSupportGesture { get; } = new KeyGesture(Key.P, ModifierKeys.Control | ModifierKeys.Shift);

        /// <summary>
        /// Unsubscribes itself first so the teardown runs once. The scope-window state is read
        /// while WindowManager is still live, saved for the next start, and read back in
        /// DataContextChanged_LoadPersistedWindows.
        /// </summary>
        private void CloseSubforms(object sender, CancelEventArgs e)
        {
            Closing -= CloseSubforms;

            App.Instance.WindowLocations.ScopeWindowOpen = WindowManager.IsOpen("ScopeWindow");

            WindowManager.Dispose();
            DataContextChanged -= ShowClearPathTuningAlert;
            DataContextChanged -= DataContextChanged_LoadPersistedWindows;
            ContentPresenter.MouseLeftButtonDown -= MouseLeftButtonDown_MainUiInMonitorMode;
            StatusControl.MouseLeftButtonDown -= MouseLeftButtonDown_MainUiInMonitorMode;
            m_accessLevelFlashTimer.Stop();
            m_accessLevelFlashTimer.Tick -= AccessLevelFlashTimer_Tick;
        }

        /// <summary>
        /// On the first connected VM, reopens ScopeWindow if it was open at the last close, is not
        /// open now, the node is supported and it is not an IP hub. On every later change it
        /// records the current scope state, or false for an unsupported node. Nothing is recorded
        /// before the first connection.
        /// </summary>
        private void DataContextChanged_LoadPersistedWindows(object sender, DependencyPropertyChangedEventArgs e)
        {
            object dataContext = null;
            Dispatcher.Invoke(() => dataContext = DataContext);
            if (!(dataContext is MainWindowVM mainVM))
            {
                return;
            }

            if (m_initialConnect == false && mainVM.IsConnected == true)
            {
                m_initialConnect = true;

                if (App.Instance.WindowLocations.ScopeWindowOpen && !WindowManager.IsOpen("ScopeWindow"))
                {
                    if (mainVM.NodeSupported && !mainVM.IsIpHub)
                    {
                        WindowManager.Open.Execute("ScopeWindow");
                    }
                }
            }
            else if (m_initialConnect == true)
            {
                if (mainVM.NodeSupported)
                {
                    App.Instance.WindowLocations.ScopeWindowOpen = WindowManager.IsOpen("ScopeWindow");
                }
                else
                {
                    App.Instance.WindowLocations.ScopeWindowOpen = false;
                }
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Exit.Execute(this);
        }

        private void ShowClearPathTuningAlert_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once: it checks the alert for the DataContext present at load, then subscribes
            // to later changes, so no alert is tried before the window has loaded.
            Loaded -= ShowClearPathTuningAlert_Loaded;
            ShowClearPathTuningAlert(this, default);
            DataContextChanged += ShowClearPathTuningAlert;
        }

        

        private void ShowClearPathTuningAlert(object sender, DependencyPropertyChangedEventArgs e)
        {
            object dataContext = null;
            Dispatcher.Invoke(() => dataContext = DataContext);
            if (!(dataContext is MainWindowVM mainVM))
            {
                return;
            }

            // ContextIdle defers the check until pending layout, render and input work is done;
            // mainVM is the one captured when the change happened.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Action(() =>
            {
                if (mainVM.IsConnected && !mainVM.IsMicroLoop && mainVM.FirmwareManager.FwValid == true)
                {
                    if (mainVM.DontAskAboutLoad != null && !mainVM.DontAskAboutLoad.ValueBool)
                    {
                        // Skipped while a FlashWindow or another alert window is open, so alerts
                        // never stack.
                        if (!Application.Current.Windows.OfType<FlashWindow>().Any() &&
                            !Application.Current.Windows.OfType<ClearPathTuningAlertWindow>().Any())
                        {
                            // only open the alert window if Node is supported
                            if (mainVM.NodeSupported)
                            {
                                WindowManager.OpenModal.Execute(new object[] { this, "ClearPathTuningAlertWindow" });
                                // RunAutoTune is read after OpenModal returns and cleared before
                                // the wizard opens, so one request opens it once: non-modal when
                                // DeveloperEnabled is set, otherwise modal and owned by this
                                // window.
                                if (RunAutoTune)
                                {
                                    RunAutoTune = false;

                                    Dispatcher.Invoke(() =>
                                    {
                                        if (mainVM.DeveloperEnabled)
                                        {
                                            WindowManager.Open.Execute("AutoTuneWizard");
                                        }
                                        else
                                        {
                                            WindowManager.OpenModal.Execute(new object[] { this, "AutoTuneWizard" });
                                        }
                                    });
                                }
                            }
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Read and cleared by ShowClearPathTuningAlert after the alert window closes.
        /// </summary>
        internal bool RunAutoTune { get; set; }

        private void AutoTuneVideo_Click(object sender, RoutedEventArgs e)
        {
            // .NET Core defaults UseShellExecute to false, so it must be set for a link or
            // document path to open in its default handler.
            var psi = new ProcessStartInfo
            {
                FileName = Properties.Resources.AutoTuneVideo,
                UseShellExecute = true
            };
            using var p = new Process { StartInfo = psi };
            p.Start();
        }

        private void TuningATwoMotorAxis_Click(object sender, RoutedEventArgs e)
        {
            // Same shell launch as AutoTuneVideo_Click with a different resource string; the
            // handlers below follow the same pattern.
            var psi = new ProcessStartInfo
            {
                FileName = Properties.Resources.TuningTwoMotorAxis,
                UseShellExecute = true
            };
            using var p = new Process { StartInfo = psi };
            p.Start();
        }

        private void SDKHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help file is looked up beside the executing assembly; if no directory can be
            // taken from its location, a DirectoryNotFoundException is thrown instead.
            var thisExePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            var folderPath = Path.GetDirectoryName(thisExePath);
            if (string.IsNullOrEmpty(folderPath))
            {
                throw new DirectoryNotFoundException("Could not find the directory path of the executing assembly for " + thisExePath);
            }
            var helpPath = Path.Combine(folderPath, "Resources\\S-FoundationRef.chm");

            using var proc = new Process { StartInfo = { FileName = helpPath, UseShellExecute = true } };
            proc.Start();
        }

        private void SystemManual_Click(object sender, RoutedEventArgs e)
        {
            // Falls back to ClearPathSCManual. For NODEID_IP nodes the default is IP53Manual, with
            // HW_AC_GREEN or HW_SEALED_CLEARPATH platforms overriding it. For other nodes the platform is
            // checked before the node ID, so an HW_AC_GREEN node always gets ACGreenManual even when
            // its ID is NODEID_EC.
            string fileName = Properties.Resources.ClearPathSCManual;
            if (DataContext is MainWindowVM vm)
            {
                if (vm.ActiveNode?.NodeID == cliNodeIds.NODEID_IP)
                {
                    fileName = Properties.Resources.IP53Manual;
                    if (vm.ActiveNode?.HardwarePlatform == cliMNOptionReg._hwPlatforms.HW_AC_GREEN)
                    {
                        fileName = Properties.Resources.ACGreenIPManual;
                    }
                    else if (vm.ActiveNode?.HardwarePlatform == cliMNOptionReg._hwPlatforms.HW_SEALED_CLEARPATH)
                    {
                        fileName = Properties.Resources.IP67Manual;
                    }
                }
                else
                {
                    if (vm.ActiveNode?.HardwarePlatform == cliMNOptionReg._hwPlatforms.HW_AC_GREEN)
                    {
                        fileName = Properties.Resources.ACGreenManual;
                    }
                    else if(vm.ActiveNode?.NodeID == cliNodeIds.NODEID_EC)
                    {
                        fileName = Properties.Resources.ClearPathECManual;
                    }
                }
            }

            OpenManual(fileName);
        }

        private void UnsealedIPManual_Click(object sender, RoutedEventArgs e)
        {
            OpenManual(Properties.Resources.IP53Manual);
        }

        private void SealedIPManual_Click(object sender, RoutedEventArgs e)
        {
            OpenManual(Properties.Resources.IP67Manual);
        }

        private void AcGreenIPManual_Click(object sender, RoutedEventArgs e)
        {
            OpenManual(Properties.Resources.ACGreenIPManual);
        }

        /// <summary>
        /// Every manual link goes through this shell launch.
        /// </summary>
        private static void OpenManual(string fileName)
        {
            var psi = new ProcessStartInfo
            {
                FileName = fileName,
                UseShellExecute = true
            };
            using var p = new Process { StartInfo = psi };
            p.Start();
        }

        private void SoftwareHelp_Click(object sender, RoutedEventArgs e)
        {
            var psi = new ProcessStartInfo
            {
                FileName = Properties.Resources.ClearPathECSoftwareReference,
                UseShellExecute = true
            };
            using var p = new Process { StartInfo = psi };
            p.Start();
        }

        private void RunGC_Click(object sender, RoutedEventArgs e)
        {
            // Forces a full collection and waits for finalizers; objects released by those
            // finalizers stay until the next collection.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private void GettingStartedAndDiagnosticTools_Click(object sender, RoutedEventArgs e)
        {
            var psi = new ProcessStartInfo
            {
                FileName = Properties.Resources.GettingStartedAndDiagnosticTools,
                UseShellExecute = true
            };
            using var p = new Process { StartInfo = psi };
            p.Start();
        }

        private void ProgrammingHelp_Click(object sender, RoutedEventArgs e)
        {
            var psi = new ProcessStartInfo
            {
                FileName = Properties.Resources.ClearPathIPSoftwareReference,
                UseShellExecute = true
            };
            using var p = new Process { StartInfo = psi };
            p.Start();
        }

        private void DownloadEDSFiles_Click(object sender, RoutedEventArgs e)
        {
            var psi = new ProcessStartInfo
            {
                FileName = Properties.Resources.DownloadEDSFiles,
                UseShellExecute = true
            };
            using var p = new Process { StartInfo = psi };
            p.Start();
        }

        private void TekTipsVideos_Click(object sender, RoutedEventArgs e)
        {
            var psi = new ProcessStartInfo
            {
                FileName = Properties.Resources.TekTipsVideos,
                UseShellExecute = true
            };
            using var p = new Process { StartInfo = psi };
            p.Start();
        }

        private void GStopCommandTuning_Click(object sender, RoutedEventArgs e)
        {
            var psi = new ProcessStartInfo
            {
                FileName = Properties.Resources.GStopCommandTuning,
                UseShellExecute = true
            };
            using var p = new Process { StartInfo = psi };
            p.Start();
        }

        private void CreateSupportPackageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The trailing underscore separates the timestamp from the window class name in each
            // file name.
            var timestamp = DateTime.Now.ToString("yyyy_MM_dd_HHmmss_", CultureInfo.InvariantCulture);
            IDictionary<string, BmpBitmapEncoder> windowImages = new Dictionary<string, BmpBitmapEncoder>();
            // Windows with zero ActualWidth have never been laid out and would give empty images,
            // so they are left out.
            foreach (var window in Application.Current.Windows.OfType<Window>().Where(w => w.ActualWidth > 0))
            {
                var filenameBase = timestamp + window.GetType().Name + "{0}.bmp";
                var filename = string.Format(CultureInfo.InvariantCulture, filenameBase, string.Empty);
                var count = 1;
                // Example: two open MessagesWindow instances produce "…MessagesWindow.bmp" and
                // then "…MessagesWindow (1).bmp", since the counter starts at 1 and rises until
                // the name is free.
                while (windowImages.ContainsKey(filename))
                {
                    filename = string.Format(CultureInfo.InvariantCulture, filenameBase, string.Format(" ({0})", count++));
                }
                // Runs on each window's own dispatcher, because the VisualBrush must read the
                // window on the thread that owns it.
                window.Dispatcher.Invoke(() => windowImages.Add(filename, GetWindowScreenShot(window)));
            }

            // Stays null unless a ScopeWindow is open and can be retrieved; SupportPackageVM
            // receives it as it is.
            string scopeData = null;
            if (WindowManager.IsOpen("ScopeWindow"))
            {
                var scopeWindow = (ScopeWindow)WindowManager.GetWindow("ScopeWindow");
                if (scopeWindow != null)
                {
                    scopeData = scopeWindow.GetScopeData();
                }
            }

            var svm = new SupportPackageVM(windowImages, scopeData);
            svm.GenerateSupportPackage();
        }

        private static BmpBitmapEncoder GetWindowScreenShot(Window window)
        {
            // The casts truncate the window size, and at 96 DPI one bitmap pixel equals one
            // device-independent unit.
            var bitmapWidth = (int)window.ActualWidth;
            var bitmapHeight = (int)window.ActualHeight;

            var renderTargetBitmap = new RenderTargetBitmap(bitmapWidth, bitmapHeight, 96, 96, PixelFormats.Pbgra32);
            // Drawing the window through a VisualBrush into a rectangle starting at 0,0 captures
            // it with its origin at the bitmap corner, whatever its offset inside its parent.
            var visualBrush = new VisualBrush(window);
            var drawingVisual = new DrawingVisual();
            using (var ctx = drawingVisual.RenderOpen())
            {
                ctx.DrawRectangle(visualBrush, null,
                    new Rect(new Point(0, 0), new Point(bitmapWidth, bitmapHeight)));
            }
            renderTargetBitmap.Render(drawingVisual);
            var bmpEncoder = new BmpBitmapEncoder();
            bmpEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
            return bmpEncoder;
        }

        /// <summary>
        /// Stops held-down shortcuts from repeating: an auto-repeated key press is marked handled
        /// when it matches any of this window's input bindings or a listed prompt gesture. The
        /// first press is not a repeat, so it still fires normally. Because this is the tunneling
        /// preview event, the repeat is handled before it reaches the bindings.
        /// </summary>
        private void PersistedLocationWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var ignoreRepeatingCommandShortcuts = false;
            foreach (InputBinding inputBinding in this.InputBindings)
            {
                if (inputBinding != null)
                {
                    // Once any binding matches, the flag stays true for the rest of the loop.
                    ignoreRepeatingCommandShortcuts = ignoreRepeatingCommandShortcuts || inputBinding.Gesture.Matches(this, e);
                }
            }

            e.Handled = e.IsRepeat &&
                        (ignoreRepeatingCommandShortcuts ||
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
                         PhoneSupportGesture.Matches(this, e));
        }
    }
}
