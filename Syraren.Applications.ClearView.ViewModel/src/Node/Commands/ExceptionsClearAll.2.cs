/*
 * Clears exceptions on every node of the network tree concurrently, replacing the base class's
 * sequential loop. Ctrl+Shift+F12 is the shortcut.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class ExceptionsClearAll : NetworkTreeCommand
    {
        public ExceptionsClearAll(IEventCollection eventCollection, INetworkTree networkTree) : base(eventCollection, networkTree, CommandKeysEnum.ClearExceptionsCmd) { }

        public override void Execute(object? parameter)
        {
            // Parallel.ForEach handles the nodes on pool threads and returns only after all of
            // them finish, so Execute blocks its caller until then.
            Parallel.ForEach(m_networkTree.Nodes, (node) =>
            {
                try
                {
                    var cmd = node.CommandShepherd.TryGetCommand(CommandKeysEnum.ClearExceptionsCmd);
                    // Unlike the base loop, each node's own CanExecute is checked first. Nodes
                    // that lack the command, or cannot run it now, are skipped without an event.
                    if ((cmd != null) && cmd.CanExecute())
                    {
                        cmd.Execute();
                    }
                }
                catch (Exception e)
                {
                    // A failure is recorded against its node, and the other nodes are still
                    // processed.
                    m_events.Add(new ExceptionEvent(e, m_networkTree, node));
                }
            });
        }

        public static KeyGesture PromptGesture { get; } = new KeyGesture(Key.F12, ModifierKeys.Control | ModifierKeys.Shift);
        public static string PromptGestureText { get; } = new KeyGestureConverter().ConvertToString(PromptGesture);
    }
}
