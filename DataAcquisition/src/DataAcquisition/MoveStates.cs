/*
 * Move states a captured point reports. DataAcqPoint.MoveState casts the raw number, so unnamed
 * values such as 4 stay bare.
 */
namespace DataAcquisition
{
    public enum MoveStates
    {
        DACQ_MSTATE_IDLE_DONE = 0,
        DACQ_MSTATE_NEG_IN = 1,
        DACQ_MSTATE_SETTLING = 2,
        DACQ_MSTATE_POS_IN = 3,
        DACQ_MSTATE_NEG_OUT = 5,
        DACQ_MSTATE_OUT_RANGE = 6,
        DACQ_MSTATE_POS_OUT = 7,
    }
}
