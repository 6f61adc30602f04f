/*
 * Exposes the given node's RMS-peak reset command, looked up by key, as a bindable UI command
 * through NodeCommand.
 */
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class ResetRmsPeak : NodeCommand
    {
        public ResetRmsPeak(INode node) : base(node, CommandKey.ResetRmsPeak)
        { }
    }
}
