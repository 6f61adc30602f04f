/*
 * Pairs a node with CommandKey.EStop through the NodeCommand base constructor, and adds nothing
 * else.
 */
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class EStop : NodeCommand
    {
        public EStop(INode node) : base(node, CommandKey.EStop) { }
    }
}
