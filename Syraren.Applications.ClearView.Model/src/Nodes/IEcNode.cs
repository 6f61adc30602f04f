/*
 * Node contract that adds an EtherCAT parameter table and raw parameter lookup by index to
 * IScNode.
 */
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    public interface IEcNode : IScNode, IEcParameterTable
    {
        cliIEtherCatParameter GetEtherCatParam(ushort index);
    }
}
