/*
 * Checks every key-down in the application, at WPF's input pre-processing stage, against a shared
 * static list of key bindings, running each matching binding whose command can execute and marking
 * the key press handled.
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
        public static IList<KeyBinding> Bindings { get; }

        static GlobalKeyBinding()
        {
            Bindings = new List<KeyBinding>();
            // Without a running Application no hook is ever attached; otherwise it is added on the
            // dispatcher at Send priority.
            Application.Current?.Dispatcher.InvokeAsync(()=>
            {
                InputManager.Current.PreProcessInput += GlobalInputEventHandler;
            }, DispatcherPriority.Send);
        }

        private static void GlobalInputEventHandler(object sender, PreProcessInputEventArgs e)
        {
            if (e.StagingItem.Input is KeyEventArgs { RoutedEvent: { } } k 
                && k.RoutedEvent == Keyboard.KeyDownEvent)
            {
            foreach (var binding in Bindings.Where(x => x.Gesture.Matches(x, k))) {
                if (binding?.Command?.CanExecute(binding.CommandParameter)?? false)
                {
                    binding?.Command?.Execute(binding.CommandParameter);
                    // Every matching binding whose command can execute runs for one key press, not
                    // just the first.
                    k.Handled = true;
                }

            }
            }
        }
    }
}
