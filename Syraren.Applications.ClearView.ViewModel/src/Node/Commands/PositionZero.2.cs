/*
 * Wraps one node's set-position-to-zero command as a UI command through NodeCommand. Ctrl+0 is the
 * shortcut, where D0 is the main-keyboard digit key rather than the keypad.
 */
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class PositionZero : NodeCommand
    {
        public PositionZero(IEventCollection eventCollection, Model.Nodes.INode? node) : base(eventCollection, node, CommandKeysEnum.PositionSetTo0Cmd) { }

        public static KeyGesture PromptGesture { get; } = new KeyGesture(Key.D0, ModifierKeys.Control);
        public static string PromptGestureText { get; } = new KeyGestureConverter().ConvertToString(PromptGesture);
    }
}
