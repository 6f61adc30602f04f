/*
 * Pairs the network tree with CommandKey.EnableRequestSet through NetworkTreeCommand, and exposes a
 * static Ctrl+E gesture with its display text.
 */
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes.Commands;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class EnableAll : NetworkTreeCommand
    {
        public EnableAll(INetworkTree networkTree) : base(networkTree, CommandKey.EnableRequestSet) { }

        public static KeyGesture PromptGesture { get; } =
            new KeyGesture(Key.E, ModifierKeys.Control);
        /// <summary>
        /// This relies on PromptGesture being initialized first, which declaration order
        /// guarantees; KeyGestureConverter renders it once as text such as "Ctrl+E".
        /// </summary>
        public static string PromptGestureText { get; } =
            new KeyGestureConverter().ConvertToString(PromptGesture);
    }
}
