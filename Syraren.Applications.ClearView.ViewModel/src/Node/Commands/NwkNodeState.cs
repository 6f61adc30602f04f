/*
 * The network state machine states of a node that Reset to Factory Defaults accepts: the node must
 * be in Init, PreOp or Reset. Init and PreOp carry the numbers of the EtherCAT state machine; Reset
 * takes the next free number.
 */
namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    /// <summary>
    /// Network (ESM) state of a node, as read from its NMT node-state parameter.
    /// </summary>
    public enum NwkNodeState : uint
    {
        Init = 1,
        PreOp = 2,
        Reset = 3,
    }
}
