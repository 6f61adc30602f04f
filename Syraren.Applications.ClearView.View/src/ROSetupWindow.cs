/*
 * Hosts a ROSetupVM created by the XAML and keeps the window's close button in step with the
 * routine's IsRunning state. Close is grayed while the routine runs and re-enabled when it stops.
 * Configure records whether the scope window was open, closes it, then runs the view model's
 * configure command. When IsRunning later turns false, the scope window is reopened if it was open
 * before. Both the Abort button and closing the window run the abort command, and closing also
 * unhooks both event handlers.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    public partial class ROSetupWindow : Window
    {
        /// <summary>
        /// Null when the XAML-created DataContext is not a ROSetupVM, so every handler checks it
        /// first.
        /// </summary>
        private readonly ROSetupVM m_roVM;

        public WindowManager WindowManager { get; } = WindowManager.Instance;

        public ROSetupWindow()
        {
            InitializeComponent();

            // The XAML sets DataContext inside InitializeComponent, so this check must come after
            // that call.
            if (DataContext is ROSetupVM roVM)
            {
                m_roVM = roVM;
                m_roVM.PropertyChanged += RoVM_PropertyChanged;
            }

            Closing += ROSetupWindow_Closing;
        }

        private void ROSetupWindow_Closing(object sender, CancelEventArgs e)
        {
            if (m_roVM != null)
            {
                m_roVM.AbortClick?.Execute(sender);
                m_roVM.PropertyChanged -= RoVM_PropertyChanged;
            }

            // Closing is never cancelled here, so the handler removes itself after its single run.
            Closing -= ROSetupWindow_Closing;
        }

        private void RoVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to IsRunning matter, matched case-insensitively.
            if (e.PropertyName.Equals("IsRunning", StringComparison.OrdinalIgnoreCase) && m_roVM != null)
            {
                // Reopens the scope only after a run ends, only if it was open when Configure was
                // clicked, and only if it is not open already, so no second copy appears.
                if (!m_roVM.IsRunning && m_roVM.ScopeWasOpen && !WindowManager.IsOpen("ScopeWindow"))
                {
                    // Runs the window work on the UI thread, whichever thread raised the event.
                    Dispatcher.Invoke(
                        () => 
                        {
                            WindowManager.Open.Execute("ScopeWindow");
                        }
                    );
                }

                if (!m_roVM.IsRunning)
                {
                    Dispatcher.Invoke(
                        () =>
                        {
                            // With bRevert false, GetSystemMenu returns the window's current
                            // system menu; re-enabling SC_CLOSE also restores the title-bar close
                            // button.
                            EnableMenuItem(GetSystemMenu(new WindowInteropHelper(this).Handle, false), SC_CLOSE, MF_ENABLED);
                        }
                    );
                }
                else if (m_roVM.IsRunning)
                {
                    Dispatcher.Invoke(
                        () =>
                        {
                            // Graying SC_CLOSE also grays the title-bar close button, so the
                            // window cannot be closed from its caption while the routine runs.
                            EnableMenuItem(GetSystemMenu(new WindowInteropHelper(this).Handle, false), SC_CLOSE, MF_GRAYED);
                        }
                    );
                }
            }
        }

        #region Windows API for disabling close on assemblies when ROS is running
        /// <summary>
        /// Standard user32 menu flags, and the system-menu Close command identifier.
        /// </summary>
        private const uint MF_GRAYED = 0x00000001;
        private const uint MF_ENABLED = 0x00000000;
        private const uint SC_CLOSE = 0xF060;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
        #endregion

        private void Configure_Click(object sender, RoutedEventArgs e)
        {
            if (m_roVM != null)
            {
                // Recorded before the scope window is closed, so the IsRunning handler knows
                // whether to reopen it.
                m_roVM.ScopeWasOpen = WindowManager.IsOpen("ScopeWindow");
                WindowManager.Close.Execute("ScopeWindow");
                m_roVM.ConfigureClick?.Execute(sender);
            }
        }

        private void Abort_Click(object sender, RoutedEventArgs e)
        {
            // Runs the same abort that closing runs, but the window stays open.
            if (m_roVM != null)
            {
                m_roVM.AbortClick?.Execute(sender);
            }
        }
    }
}
