/*
 * Internal factory that builds one node parameter from a raw node and its parameter info, with a
 * write-access provider attached.
 */
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    internal interface INodeParamGenerator
    {
        INodeParameterBase CreateParam(cliINode node, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider);
    }
}
