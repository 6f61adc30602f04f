/*
 * Node command that issues the ResetRmsPeakHold key for the given node through NodeCommand, with
 * no extra behaviour.
 */
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class ResetRmsPeak : NodeCommand
    {
        public ResetRmsPeak(IEventCollection eventCollection, INode node) :
            base(eventCollection, node, CommandKeysEnum.ResetRmsPeakHold)
        {
        }
    }
}
