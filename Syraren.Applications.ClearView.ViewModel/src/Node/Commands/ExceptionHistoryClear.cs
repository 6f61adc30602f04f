/*
 * Exposes the given node's exception-history clear command, looked up by key, as a bindable UI
 * command through NodeCommand.
 */
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class ExceptionHistoryClear : NodeCommand
    {
        public ExceptionHistoryClear(INode node) : base(node, CommandKey.ExceptionHistoryClear)
        { }
    }
}
