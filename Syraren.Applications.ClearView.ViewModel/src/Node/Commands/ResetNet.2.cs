/*
 * Resets the active network by cancelling its poller, sending the reset command through the active
 * node, and restarting the poller. It overrides the base class's loop over all nodes. Ctrl+A is
 * the shortcut.
 */
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class ResetNet : NetworkTreeCommand
    {
        public ResetNet(IEventCollection eventCollection, INetworkTree networkTree) : base(eventCollection, networkTree, CommandKeysEnum.ResetNetCmd) { }

        public override void Execute(object? parameter)
        {
            var net = m_networkTree.ActiveNetwork;
            if (!(net is null))
            {
                // Polling is stopped before the reset command goes out so that the poller does not
                // query nodes during the reset.
                net.Poller.Cancel();

                try
                {
                    // Only the active node receives the command, because one node is enough to
                    // reach the network. If there is no active node or it lacks the command,
                    // nothing is sent.
                    m_networkTree.ActiveNode?.CommandShepherd.TryGetCommand(m_commandKey)?.Execute();
                }
                catch (System.Exception e)
                {
                    m_events.Add(new ExceptionEvent(e, net));
                }

                // This is reached whether or not the command failed, because the exception is
                // caught above. Polling therefore always resumes.
                net.Poller.Restart();
            }
        }

        public static KeyGesture PromptGesture { get; } = new KeyGesture(Key.A, ModifierKeys.Control);
        public static string PromptGestureText { get; } = new KeyGestureConverter().ConvertToString(PromptGesture);
    }
}
