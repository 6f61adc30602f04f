/*
 * Exposes the given node's position-zero command, looked up by key, as a bindable UI command
 * through NodeCommand, with Ctrl+0 as its shortcut.
 */
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    /// <summary>
    /// The shortcut uses Key.D0, the 0 on the main key row rather than the one on the numeric
    /// keypad.
    /// </summary>
    public class PositionZero : NodeCommand
    {
        /// <summary>
        ///     Key Gesture Property
        /// </summary>
        public static KeyGesture PromptGesture { get; } = new KeyGesture(Key.D0, ModifierKeys.Control);

        /// <summary>
        ///     Key Gesture Text Property
        /// </summary>
        public static string PromptGestureText { get; } = new KeyGestureConverter().ConvertToString(PromptGesture);

        public PositionZero(INode node) : base(node, CommandKey.PositionZero)
        { }
    }     
}
