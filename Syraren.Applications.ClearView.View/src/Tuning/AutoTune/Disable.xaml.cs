/*
 * Lets the user jog the motor from the keyboard during the disable step. On load the page hooks
 * key events on its host window, so the jog keys act wherever focus sits in that window, and it
 * unhooks them on unload. Ctrl with a keypad key presses one of four jog buttons, and releasing
 * that key or Ctrl releases it. Next advances the shared AutoTuneVM, and Cancel closes the whole
 * wizard window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    /// <summary>
    /// Interaction logic for Disable.xaml
    /// </summary>
    public partial class Disable : Page
    {
        /// <summary>
        /// Window the key handlers were attached to in Loaded, kept so Unloaded detaches them from
        /// that same window.
        /// </summary>
        private Window m_parentWindow;

        public Disable(AutoTuneVM autoTuneVM)
        {
            InitializeComponent();

            DataContext = autoTuneVM;
            Loaded += Disable_Loaded;
        }

        private void Disable_Loaded(object sender, RoutedEventArgs e)
        {
            // Window-level KeyDown and KeyUp receive keys whichever control inside the window has
            // focus.
            m_parentWindow = Window.GetWindow(this);

            m_parentWindow.KeyDown += Disable_KeyDown;
            m_parentWindow.KeyUp += Disable_KeyUp;

            // Loaded is swapped for Unloaded here and swapped back in Disable_Unloaded, so only
            // one pair of key handlers is attached even if the page is left and shown again.
            Loaded -= Disable_Loaded;
            Unloaded += Disable_Unloaded;
        }

        private void Disable_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_parentWindow != null)
            {
                m_parentWindow.KeyDown -= Disable_KeyDown;
                m_parentWindow.KeyUp -= Disable_KeyUp;
            }

            Unloaded -= Disable_Unloaded;
            Loaded += Disable_Loaded;
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            ((AutoTuneVM)DataContext).Next();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            WindowManager.Instance.Close.Execute("AutoTuneWizard");
        }

        private void Disable_KeyDown(object sender, KeyEventArgs e)
        {
            // Auto-repeat is ignored, so holding a key issues one press, and the jog runs until
            // the matching key-up sends the release.
            if (e.IsRepeat)
            {
                return;
            }

            // Jogging needs Ctrl held. PositiveJogEnabled gates the counterclockwise pair and
            // NegativeJogEnabled the clockwise pair, and each button must also be enabled. For
            // example, Ctrl+Add with PositiveJogEnabled true and CounterClockwiseJogButton enabled
            // runs that button's press command.
            if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                var autoTuneVM = (AutoTuneVM)DataContext;
                if (autoTuneVM.DisableVM.PositiveJogEnabled)
                {
                    if (e.Key == Key.Add && CounterClockwiseJogButton.IsEnabled)
                    {
                        CounterClockwiseJogButton.PressCommand.Execute(CounterClockwiseJogButton.CommandParameter);
                    }
                    if (e.Key == Key.Multiply && FastCounterClockwiseJogButton.IsEnabled)
                    {
                        FastCounterClockwiseJogButton.PressCommand.Execute(FastCounterClockwiseJogButton.CommandParameter);
                    }
                }
                if (autoTuneVM.DisableVM.NegativeJogEnabled)
                {
                    if (e.Key == Key.Subtract && ClockwiseJogButton.IsEnabled)
                    {
                        ClockwiseJogButton.PressCommand.Execute(ClockwiseJogButton.CommandParameter);
                    }
                    if (e.Key == Key.Divide && FastClockwiseJogButton.IsEnabled)
                    {
                        FastClockwiseJogButton.PressCommand.Execute(FastClockwiseJogButton.CommandParameter);
                    }
                }
            }
        }

        private void Disable_KeyUp(object sender, KeyEventArgs e)
        {
            // Letting go of either Ctrl key releases all four jog buttons, so dropping the
            // modifier stops any jog even while a keypad key is still held.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                this.ClockwiseJogButton.ReleaseCommand.Execute(ClockwiseJogButton.CommandParameter);
                this.CounterClockwiseJogButton.ReleaseCommand.Execute(CounterClockwiseJogButton.CommandParameter);
                this.FastClockwiseJogButton.ReleaseCommand.Execute(FastClockwiseJogButton.CommandParameter);
                this.FastCounterClockwiseJogButton.ReleaseCommand.Execute(FastCounterClockwiseJogButton.CommandParameter);
            }
            // Keypad key-ups release their own button whether or not Ctrl is still down, matching
            // the key mapping in Disable_KeyDown.
            if (e.Key == Key.Add)
            {
                CounterClockwiseJogButton.ReleaseCommand.Execute(CounterClockwiseJogButton.CommandParameter);
            }
            if (e.Key == Key.Multiply)
            {
                FastCounterClockwiseJogButton.ReleaseCommand.Execute(FastCounterClockwiseJogButton.CommandParameter);
            }
            if (e.Key == Key.Subtract)
            {
                ClockwiseJogButton.ReleaseCommand.Execute(ClockwiseJogButton.CommandParameter);
            }
            if (e.Key == Key.Divide)
            {
                FastClockwiseJogButton.ReleaseCommand.Execute(FastClockwiseJogButton.CommandParameter);
            }
        }
    }
}
