/*
 * Sends the enable-node command to each node in the network tree that provides it, through the
 * inherited NetworkTreeCommand.Execute. It also defines Ctrl+E as the keyboard shortcut.
 */
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Utilities.MvvmToolKit;
using System.Windows.Input;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class EnableAll : NetworkTreeCommand
    {
        public EnableAll(IEventCollection eventCollection, INetworkTree networkTree) : base(eventCollection, networkTree, CommandKeysEnum.EnableNodeCmd)
        {
        }

        public static KeyGesture PromptGesture { get; } = new KeyGesture(Key.E, ModifierKeys.Control);
        /// <summary>
        /// The display text is produced once, when the type is initialized, by converting the
        /// gesture with WPF's KeyGestureConverter.
        /// </summary>
        public static string PromptGestureText { get; } = new KeyGestureConverter().ConvertToString(PromptGesture);
    }
}
