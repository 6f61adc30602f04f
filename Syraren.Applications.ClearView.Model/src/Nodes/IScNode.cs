/*
 * Marks a servo node of the ClearPath-SC family (serial, EtherCAT, EtherNet/IP and native IP
 * variants). It adds nothing to the node contract; callers test for it to tell these nodes from
 * the hub.
 */
namespace Syraren.Applications.ClearView.Model.Nodes
{
    /// <summary>
    /// Interface for a ClearPath-SC servo node.
    /// </summary>
    public interface IScNode : INode
    {
    }
}
