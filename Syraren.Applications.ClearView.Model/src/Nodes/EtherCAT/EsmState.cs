/*
 * Numbers the EtherCAT state machine states. The values are not consecutive: Op is 8, after SafeOp
 * at 4.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.EtherCAT
{

    ///EtherCAT State Machine
    public enum EsmState
    {
        Unknown = 0, ///Unknown state
        Init      = 1,    ///Init state
        PreOp     = 2,     ///Pre Opperational
        Bootstrap = 3, ///Boot strap
        SafeOp    = 4,     ///Safe Opperational
        Op        = 8        ///Opperational
    }
}
