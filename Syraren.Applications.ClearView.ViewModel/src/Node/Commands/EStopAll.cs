/*
 * Sends the emergency-stop command to every node in the tree, with Escape as its shortcut, reusing
 * the base class's per-node loop with the NodeEstop key.
 */
using System.Linq;
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes.Commands;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class EStopAll : NetworkTreeCommand
    {
        /// <summary>
        ///     Key Gesture Property
        /// </summary>
        public static KeyGesture PromptGesture { get; } = new KeyGesture(Key.Escape);

        /// <summary>
        ///     Key Gesture Text Property
        /// </summary>
        public static string PromptGestureText { get; } = new KeyGestureConverter().ConvertToString(PromptGesture);

        public EStopAll(INetworkTree networkTree) : base(networkTree, CommandKey.EStop)
        { }

        /// <summary>
        /// Enabled whenever any node exists, without the base check on the active node's access
        /// level.
        /// </summary>
        public override bool CanExecute(object d) => m_networkTree.Nodes.Any();
    }
}
