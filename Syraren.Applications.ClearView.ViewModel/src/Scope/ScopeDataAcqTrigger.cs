/*
 * Scope capture trigger events with implicit values 0 to 20. The move events come in positive,
 * negative and either-direction triples, and Unknown is last at 20.
 */
namespace Syraren.Applications.ClearView.ViewModel.Scope
{
    public enum ScopeDataAcqTrigger
    {
        PosMoveStart,
        NegMoveStart,
        MoveStart,
        PosMoveEnd,
        NegMoveEnd,
        MoveEnd,
        PosMoveDone,
        NegMoveDone,
        MoveDone,
        DriveException,
        DriveDisable,
        DriveInSat,
        ModeAsserted,
        ModeDeasserted,
        ValueRise,
        ValueFall,
        InAOn,
        InAOff,
        InBOn,
        InBOff,
        Unknown
    }
}
