/*
 * Binds the node's stop-status-clear command through the NodeCommand base and exposes the
 * Shift+F12 gesture for it, plus that gesture as display text.
 */
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class StopStatusClear : NodeCommand
    {
        public StopStatusClear(INode node) : base(node, CommandKey.StopStatusClear) { }

        public static KeyGesture PromptGesture { get; } = new KeyGesture(Key.F12, ModifierKeys.Shift);
        public static string PromptGestureText { get; } = new KeyGestureConverter().ConvertToString(PromptGesture);
    }
}
