/*
 * Pairs a node with CommandKey.AlertsClear by passing both to the NodeCommand base constructor,
 * and adds nothing else.
 */
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class AlertsClear : NodeCommand
    {
        public AlertsClear(INode node) : base(node, CommandKey.AlertsClear) { }
    }
}
