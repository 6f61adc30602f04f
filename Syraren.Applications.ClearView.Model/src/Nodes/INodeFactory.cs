/*
 * Internal factory that turns a raw cliINode into an INode.
 */
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    internal interface INodeFactory
    {
        INode CreateINode(cliINode node);
    }
}
