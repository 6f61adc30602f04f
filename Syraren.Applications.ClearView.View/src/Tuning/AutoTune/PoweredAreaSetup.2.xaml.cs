/*
 * Serves the step for setting the travel area under power, with Back, Next, Cancel and two jog
 * buttons driven from the keyboard. It attaches KeyDown and KeyUp to the host window on load and
 * detaches them on unload. Holding Control while pressing a key enables the motor through the view
 * model and may start a jog; releasing Control disables the motor and releases both jogs, while
 * releasing plus or minus stops only its own jog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    public partial class PoweredAreaSetup : Page
    {
        /// <summary>
        /// Window hooked on load and kept so Unloaded detaches from the same one.
        /// </summary>
        private Window m_parentWindow;

        public PoweredAreaSetup(AutoTuneVM autoTuneVM)
        {
            InitializeComponent();

            DataContext = autoTuneVM;

            Loaded += PoweredAreaSetup_Loaded;
        }

        /// <summary>
        /// Unsubscribing from Loaded prevents duplicate window handlers if Loaded fires again while
        /// attached.
        /// </summary>
        private void PoweredAreaSetup_Loaded(object sender, RoutedEventArgs e)
        {
            m_parentWindow = Window.GetWindow(this);
            m_parentWindow.KeyDown += PoweredAreaSetup_KeyDown;
            m_parentWindow.KeyUp += PoweredAreaSetup_KeyUp;
            Loaded -= PoweredAreaSetup_Loaded;
            Unloaded += PoweredAreaSetup_Unloaded;
        }

        /// <summary>
        /// Rehooking Loaded lets the page reattach when it is shown again.
        /// </summary>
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
            ((AutoTuneVM)DataContext).Back();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            ((AutoTuneVM)DataContext).Next();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        private void PoweredAreaSetup_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.IsRepeat)
            {
                return;
            }

            if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                ((AutoTuneVM)DataContext).AreaSetupVM.EnableMotor.Execute(null);
                // By this point EnableMotor has run for any non-repeat key pressed with Control,
                // even a key that is not a jog key. Both numpad and main-row plus and minus are
                // accepted, and CanExecute gates the press instead of IsEnabled.
                if (e.Key == Key.Add || e.Key == Key.OemPlus)
                {
                    if (CounterClockwiseJogButton.PressCommand.CanExecute(CounterClockwiseJogButton.CommandParameter))
                    {
                        CounterClockwiseJogButton.PressCommand.Execute(CounterClockwiseJogButton.CommandParameter);
                        // Returning ends handling once the counter-clockwise press has run.
                        return;
                    }
                }
                if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
                {
                    if (ClockwiseJogButton.PressCommand.CanExecute(ClockwiseJogButton.CommandParameter))
                    {
                        ClockwiseJogButton.PressCommand.Execute(ClockwiseJogButton.CommandParameter);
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

            // Releasing Control disables the motor and releases both jogs with a null parameter;
            // the else-if chain means a single key up reaches only one branch.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                ((AutoTuneVM)DataContext).AreaSetupVM.DisableMotor.Execute(null);
                ClockwiseJogButton.ReleaseCommand.Execute(null);
                CounterClockwiseJogButton.ReleaseCommand.Execute(null);
            }
            else if (e.Key == Key.Add || e.Key == Key.OemPlus)
            {
                CounterClockwiseJogButton.ReleaseCommand.Execute(null);
            }
            else if (e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                ClockwiseJogButton.ReleaseCommand.Execute(null);
            }
        }
    }
}
