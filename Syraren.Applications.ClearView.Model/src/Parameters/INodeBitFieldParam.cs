/*
 * A bit-field parameter held by a node: the general bit-field contract joined with the
 * node-specific parameter contract.
 */
namespace Syraren.Applications.ClearView.Model.Parameters
{
    /// <summary>
    /// Interface for a bit-field parameter held by a node.
    /// </summary>
    public interface INodeBitFieldParam : IBitFieldParam, INodeParameterBase
    {
    }
}
