/*
 * Restart command for a node, built on NodeCommand with the PerformRestart key, plus a static
 * Ctrl+R key gesture and its display text for prompts.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Polling;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class ResetNode : NodeCommand
    {
        public ResetNode(IEventCollection eventCollection, INode node) :
            base(eventCollection, node, CommandKeysEnum.PerformRestart)
        {
        }

        public static KeyGesture PromptGesture { get; } = new KeyGesture(Key.R, ModifierKeys.Control);

        /// <summary>
        /// Computed once from the gesture with the WPF converter; static initializers run in
        /// declaration order, so PromptGesture is already set here.
        /// </summary>
        public static string PromptGestureText { get; } =
            new KeyGestureConverter().ConvertToString(PromptGesture);
    }
}
