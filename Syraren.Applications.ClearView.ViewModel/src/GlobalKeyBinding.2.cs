/*
 * Runs commands for key presses anywhere in the application by subscribing once, on first use of
 * the class, to the input manager's pre-process stage and checking each key-down against a shared
 * static list of bindings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Syraren.Applications.ClearView.ViewModel
{
    internal class GlobalKeyBinding
    {
        public static IList<KeyBinding> Bindings
        {
            get;
        }

        static GlobalKeyBinding()
        {
            Bindings = new List<KeyBinding>();

            // When there is no current Application, nothing is subscribed and bindings never fire.
            Application.Current?.Dispatcher.Invoke(() => InputManager.Current.PreProcessInput += GlobalInputEventHandler);
        }

        private static void GlobalInputEventHandler(object sender, PreProcessInputEventArgs e)
        {
            InputEventArgs eventArg = e.StagingItem.Input;
            if (eventArg is KeyEventArgs keyEventArg && keyEventArg.RoutedEvent == Keyboard.KeyDownEvent)
            {
                // Every matching binding is tried, so one key press can run several commands.
                foreach (KeyBinding bind in Bindings.Where(x => x.Gesture.Matches(x, keyEventArg)))
                {
                    if (bind.Command?.CanExecute(bind.CommandParameter) ?? false)
                    {
                        bind.Command?.Execute(bind.CommandParameter);
                        // Marking the event handled stops normal routing of the key.
                        keyEventArg.Handled = true;
                    }
                }
            }
        }
    }
}
