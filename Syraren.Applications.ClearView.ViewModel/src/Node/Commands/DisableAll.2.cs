/*
 * Sends the disable-node command to each node in the network tree that provides it, through the
 * inherited NetworkTreeCommand.Execute. It also defines Ctrl+D as the keyboard shortcut.
 */
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class DisableAll : NetworkTreeCommand
    {
        public DisableAll(IEventCollection eventCollection, INetworkTree networkTree) : base(eventCollection, networkTree, CommandKeysEnum.DisableNodeCmd) { }

        public static KeyGesture PromptGesture { get; } = new KeyGesture(Key.D, ModifierKeys.Control);
        /// <summary>
        /// The display text is produced once, when the type is initialized, by converting the
        /// gesture with WPF's KeyGestureConverter.
        /// </summary>
        public static string PromptGestureText { get; } = new KeyGestureConverter().ConvertToString(PromptGesture);
    }
}
