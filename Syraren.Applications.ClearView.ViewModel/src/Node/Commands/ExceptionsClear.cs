/*
 * Exposes the given node's exception clear command, looked up by key, as a bindable UI command
 * through NodeCommand.
 */
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class ExceptionsClear : NodeCommand
    {
        public ExceptionsClear(INode node) : base(node, CommandKey.ExceptionsClear)
        { }
    }
}
