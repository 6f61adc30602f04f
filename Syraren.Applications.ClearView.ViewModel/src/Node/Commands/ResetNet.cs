/*
 * Resets the network through the active node, with Ctrl+A as its shortcut, and pauses the
 * network's poller around the reset.
 */
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Networks;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class ResetNet : NetworkTreeCommand
    {
        /// <summary>
        ///     Key Gesture Property
        /// </summary>
        public static KeyGesture PromptGesture { get; } = new KeyGesture(Key.A, ModifierKeys.Control);

        /// <summary>
        ///     Key Gesture Text Property
        /// </summary>
        public static string PromptGestureText { get; } = new KeyGestureConverter().ConvertToString(PromptGesture);

        /// <summary>
        /// No command key is given because Execute is replaced, and enablement keeps the base
        /// access-level rule.
        /// </summary>
        public ResetNet(INetworkTree networkTree) : base(networkTree)
        {
        }

        public override void Execute(object parameter)
        {
            var network = m_networkTree.ActiveNetwork;
            if (network != null)
            {
                // The poller is restarted even when the reset throws, because the exception is
                // caught and logged first. With no active node, the poller is just cancelled and
                // restarted.
                network.Poller.Cancel();
                try
                {
                    m_networkTree.ActiveNode?.ResetNet();
                }
                catch (System.Exception ex)
                {
                    MessageWindowLogger.LogMessage(ex, network);
                }

                network.Poller.Restart();
            }
        }
    }
}
