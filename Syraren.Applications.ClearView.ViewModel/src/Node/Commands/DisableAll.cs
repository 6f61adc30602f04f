/*
 * Pairs the network tree with CommandKey.EnableRequestClear through NetworkTreeCommand, and exposes a
 * static Ctrl+D gesture with its display text.
 */
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes.Commands;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class DisableAll : NetworkTreeCommand
    {
        public DisableAll(INetworkTree networkTree) : base(networkTree, CommandKey.EnableRequestClear) { }

        public static KeyGesture PromptGesture { get; } =
            new KeyGesture(Key.D, ModifierKeys.Control);
        /// <summary>
        /// Static initializers run in declaration order, so PromptGesture must stay above this
        /// line; the text is built once, such as "Ctrl+D".
        /// </summary>
        public static string PromptGestureText { get; } =
            new KeyGestureConverter().ConvertToString(PromptGesture);
    }
}
