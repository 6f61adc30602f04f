/*
 * Clears exceptions on every node in the tree at once, with Ctrl+Shift+F12 as its shortcut. It
 * keeps the base class's enablement rule but replaces the base's sequential loop with a parallel
 * one.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class ExceptionsClearAll : NetworkTreeCommand
    {
        /// <summary>
        ///     Key Gesture Property
        /// </summary>
        public static KeyGesture PromptGesture { get; } = new KeyGesture(Key.F12, ModifierKeys.Control | ModifierKeys.Shift);

        /// <summary>
        ///     Key Gesture Text Property
        /// </summary>
        public static string PromptGestureText { get; } = new KeyGestureConverter().ConvertToString(PromptGesture);

        public ExceptionsClearAll(INetworkTree networkTree) : base(networkTree, CommandKey.ExceptionsClear) { }

        public override void Execute(object parameter)
        {
            // Parallel.ForEach runs the nodes concurrently but returns only after all of them
            // finish, so the calling thread waits for the slowest node.
            Parallel.ForEach(m_networkTree.Nodes,
                             node =>
                             {
                                 try
                                 {
                                     // Each node's factory supplies the command, and a node whose
                                     // factory returns null is skipped.
                                     var cmd = node.CommandFactory.TryGetCommand(CommandKey.ExceptionsClear);
                                     if (cmd != null && cmd.CanExecute())
                                         cmd.Execute();
                                     cmd?.Dispose();
                                 }
                                 catch (Exception ex)
                                 {
                                     // Catching per node keeps one failing node from stopping the
                                     // rest and logs which node failed.
                                     MessageWindowLogger.LogMessage(ex, m_networkTree, node);
                                 }
                             });
        }
    }
}
