/*
 * Serves the wizard step where the motor is disabled, with Next, Cancel and jogging from the
 * keyboard while Control is held. On load the page hooks KeyDown and KeyUp on its host window, and
 * on unload it unhooks them and rearms the load hook, so only the page on screen reacts to keys. A
 * key press runs a jog button's PressCommand, gated by the view model's jog flags and the button's
 * enabled state; a key release runs ReleaseCommand without any gate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View.Tuning.AutoTune
{
    public partial class Disable : Page
    {
        /// <summary>
        /// Host window captured on load and kept so Unloaded detaches from that same window.
        /// </summary>
        private Window m_parentWindow;

        public Disable(AutoTuneVM autoTuneVM)
        {
            InitializeComponent();
            DataContext = autoTuneVM;

            Loaded += Disable_Loaded;
        }

        /// <summary>
        /// Handlers go on the window rather than the page, so the keys work wherever focus sits
        /// inside the window. Removing this handler stops a second Loaded from subscribing twice.
        /// </summary>
        private void Disable_Loaded(object sender, RoutedEventArgs e)
        {
            m_parentWindow = Window.GetWindow(this);
            m_parentWindow.KeyDown += Disable_KeyDown;
            m_parentWindow.KeyUp += Disable_KeyUp;
            Loaded -= Disable_Loaded;
            Unloaded += Disable_Unloaded;
        }

        /// <summary>
        /// Detaching keeps the window from holding this page and jogging from it after navigation;
        /// rehooking Loaded lets the page attach again if it is shown once more.
        /// </summary>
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
            Window.GetWindow(this).Close();
        }

        private void Disable_KeyDown(object sender, KeyEventArgs e)
        {
            // Held keys auto-repeat; skipping repeats gives one press per physical key press.
            if (e.IsRepeat)
            {
                return;
            }

            if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                AutoTuneVM autoTuneVM = (AutoTuneVM)DataContext;
                // Add and Multiply jog counter-clockwise at normal and fast speed, but only while
                // positive jogging is allowed and the button is enabled.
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

        /// <summary>
        /// Releases ignore the jog flags and IsEnabled, so a jog still stops if a flag changed
        /// while the key was held. For Ctrl+Add, letting go of Ctrl first releases all four jogs
        /// here, and releasing Add later sends CounterClockwiseJogButton's release again.
        /// </summary>
        private void Disable_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                ClockwiseJogButton.ReleaseCommand.Execute(ClockwiseJogButton.CommandParameter);
                CounterClockwiseJogButton.ReleaseCommand.Execute(CounterClockwiseJogButton.CommandParameter);
                FastClockwiseJogButton.ReleaseCommand.Execute(FastClockwiseJogButton.CommandParameter);
                FastCounterClockwiseJogButton.ReleaseCommand.Execute(FastCounterClockwiseJogButton.CommandParameter);
            }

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
