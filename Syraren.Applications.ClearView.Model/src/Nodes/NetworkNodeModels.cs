/*
 * Model numbers of networked servo nodes, as found in the upper bits of a node's device ID
 * (device ID shifted right by 8). They share the numbering of the wrapper's node IDs: ClearPath
 * at 0x0b and ClearPath-SC at 0x0c. The second HLFB model has no node ID of its own and takes the
 * next free number.
 */
namespace Syraren.Applications.ClearView.Model.Nodes
{
    /// <summary>
    /// Model numbers of networked servo nodes.
    /// </summary>
    public enum NetworkNodeModels : uint
    {
        HLFBNetNodeModel = 0x0b,
        ClearPathSCNetNodeModel = 0x0c,
        HLFB2NetNodeModel = 0x13
    }
}
