/*
 * Marks a servo node reached through an EtherNet/IP adapter. It adds nothing to the servo node
 * contract; callers test for it to pick the EtherNet/IP settings.
 */
namespace Syraren.Applications.ClearView.Model.Nodes
{
    /// <summary>
    /// Interface for an EtherNet/IP servo node.
    /// </summary>
    public interface IIpNode : IScNode
    {
    }
}
