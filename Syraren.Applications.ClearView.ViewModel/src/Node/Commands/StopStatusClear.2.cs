/*
 * Node command that issues the StopStatusClear key for a node, with a static Shift+F12 key gesture
 * and its text for use in prompts.
 */
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class StopStatusClear : NodeCommand
    {
        public StopStatusClear(IEventCollection eventCollection, INode node) :
            base(eventCollection, node, CommandKeysEnum.StopStatusClear)
        {
        }

        public static KeyGesture PromptGesture { get; } = new KeyGesture(Key.F12, ModifierKeys.Shift);

        /// <summary>
        /// Computed once with the WPF converter; static initializers run in declaration order, so
        /// PromptGesture is already set here.
        /// </summary>
        public static string PromptGestureText { get; } =
            new KeyGestureConverter().ConvertToString(PromptGesture);
    }
}
