/*
 * Triggers the e-stop command on each node in the network tree that provides it, using the
 * inherited Execute. It offers F12 as the shortcut and Escape as a second one.
 */
using System.Linq;
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class EStopAll : NetworkTreeCommand
    {
        public EStopAll(IEventCollection eventCollection, INetworkTree networkTree) : base(eventCollection, networkTree, CommandKeysEnum.TriggerEStopCmd) { }

        /// <summary>
        /// This replaces the base check and ignores the active node's access level. The command is
        /// therefore available whenever the tree holds at least one node.
        /// </summary>
        public override bool CanExecute(object? d) => m_networkTree.Nodes.Any();

        public static KeyGesture PromptGesture { get; } = new KeyGesture(Key.F12);
        public static string PromptGestureText { get; } = new KeyGestureConverter().ConvertToString(PromptGesture);

        public static KeyGesture PromptGestureAlt { get; } = new KeyGesture(Key.Escape);
        public static string PromptGestureAltText { get; } = new KeyGestureConverter().ConvertToString(PromptGestureAlt);
    }
}
