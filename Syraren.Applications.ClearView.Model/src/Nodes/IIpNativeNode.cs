/*
 * Node contract that only adds ENABLE_REQ_FLD, a field-name constant that can be read without an
 * instance.
 */
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    public interface IIpNativeNode : IScNode
    {
        public const string ENABLE_REQ_FLD = "Enable Request";
    }
}
