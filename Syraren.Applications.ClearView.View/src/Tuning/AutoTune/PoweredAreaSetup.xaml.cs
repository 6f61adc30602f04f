/*
 * Area setup page where the motor is powered only while Ctrl is held. It hooks the key events of
 * its host window on load and unhooks them on unload. Any non-repeated key-down with Ctrl held
 * enables the motor, and plus or minus then presses a jog button. Releasing Ctrl disables the
 * motor and releases both buttons. When the VM reports IsIP, a brake note is added to the notes
 * list on load.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    /// <summary>
    /// Interaction logic for PoweredAreaSetup.xaml
    /// </summary>
    public partial class PoweredAreaSetup : Page
    {
        /// <summary>
        /// Window hooked in Loaded, kept so Unloaded detaches the handlers from that same window.
        /// </summary>
        private Window m_parentWindow;

        /// <summary>
        /// Set once the brake note is in the notes list, so later loads do not add it again.
        /// </summary>
        private bool m_brakeNoteAdded;

        public PoweredAreaSetup(AutoTuneVM autoTuneVM)
        {
            InitializeComponent();

            DataContext = autoTuneVM;
            Loaded += PoweredAreaSetup_Loaded;
        }

        private void PoweredAreaSetup_Loaded(object sender, RoutedEventArgs e)
        {
            m_parentWindow = Window.GetWindow(this);

            m_parentWindow.KeyDown += PoweredAreaSetup_KeyDown;
            m_parentWindow.KeyUp += PoweredAreaSetup_KeyUp;

            Loaded -= PoweredAreaSetup_Loaded;
            // Loaded and Unloaded trade places so only one pair of key handlers is attached at a
            // time across repeated visits.
            Unloaded += PoweredAreaSetup_Unloaded;
            
            var autoTuneVM = DataContext as AutoTuneVM;
            // The as cast with a null check means a page without an AutoTuneVM context skips the
            // brake note instead of throwing.
            if (autoTuneVM != null && autoTuneVM.IsIP && !m_brakeNoteAdded)
            {
                m_brakeNoteAdded = true;
                InportantNotesList.ListItems.Add(new ListItem(new Paragraph(new Run("Power-off brakes will not release during the auto-tune process. If this axis has a brake installed, manually override the brake before moving the motor."))));
            }
        }

        private void PoweredAreaSetup_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_parentWindow != null)
            {
                m_parentWindow.KeyDown -= PoweredAreaSetup_KeyDown;
                m_parentWindow.KeyUp -= PoweredAreaSetup_KeyUp;
            }

            Unloaded -= PoweredAreaSetup_Unloaded;
            Loaded += PoweredAreaSetup_Loaded;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            var autoTuneVM = (AutoTuneVM)DataContext;
            autoTuneVM.Back();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            var autoTuneVM = (AutoTuneVM)DataContext;
            autoTuneVM.Next();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            WindowManager.Instance.Close.Execute("AutoTuneWizard");
        }

        private void PoweredAreaSetup_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.IsRepeat)
            {
                return;
            }

            if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                var autoTuneVM = (AutoTuneVM)DataContext;
                // EnableMotor runs on every non-repeated key-down while Ctrl is held, before the
                // key is checked, so the motor is enabled even for keys that do not jog.
                autoTuneVM.AreaSetupVM.EnableMotor.Execute(null);
                // Both the keypad and the main-row plus and minus keys jog, and each press is
                // gated on CanExecute of that button's press command. Example: Ctrl down, then
                // plus down, enables the motor and presses counterclockwise. Plus up releases it,
                // and the motor stays enabled until Ctrl comes up.
                if (e.Key == Key.Add || e.Key == Key.OemPlus)
                {
                    if (this.CounterClockwiseJogButton.PressCommand.CanExecute(this.CounterClockwiseJogButton.CommandParameter))
                    {
                        this.CounterClockwiseJogButton.PressCommand.Execute(this.CounterClockwiseJogButton.CommandParameter);
                        return;
                    }
                }
                if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
                {
                    if (this.ClockwiseJogButton.PressCommand.CanExecute(ClockwiseJogButton.CommandParameter))
                    {
                        this.ClockwiseJogButton.PressCommand.Execute(ClockwiseJogButton.CommandParameter);
                    }
                }
            }
        }

        private void PoweredAreaSetup_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.IsRepeat)
            {
                return;
            }

            // Releasing Ctrl ends the powered session: the motor is disabled and both jog buttons
            // are released, then the method returns without checking the jog keys.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                var autoTuneVM = (AutoTuneVM)DataContext;
                autoTuneVM.AreaSetupVM.DisableMotor.Execute(null);
                this.ClockwiseJogButton.ReleaseCommand.Execute(null);
                this.CounterClockwiseJogButton.ReleaseCommand.Execute(null);
                return;
            }
            // Releasing plus or minus alone stops only its own jog, and the motor stays enabled
            // while Ctrl is still down.
            if (e.Key == Key.Add || e.Key == Key.OemPlus)
            {
                CounterClockwiseJogButton.ReleaseCommand.Execute(null);
                return;
            }
            if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                ClockwiseJogButton.ReleaseCommand.Execute(null);
            }
        }
    }
}
