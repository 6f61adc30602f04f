/*
 * Exception states a captured point can report. DataAcqPoint.Exception casts the raw number here,
 * so unnamed values such as 1 stay bare numbers.
 */
namespace DataAcquisition
{
    public enum ExceptionStates
    {
        DACQ_EXCP_ENABLED = 0,
        DACQ_EXCP_VOLT_SAT = 2,
        DACQ_EXCP_TRQ_SAT = 3,
        DACQ_EXCP_TRQ_VOLT_SAT = 4,
        DACQ_EXCP_REGEN_ACTIVE = 5,
        DACQ_EXCP_OVER_SPEED = 6,
        DACQ_EXCP_HARD_STOP = 7,
        DACQ_EXCP_POS_LIMIT = 8,
        DACQ_EXCP_NEG_LIMIT = 9,
        DACQ_EXCP_SHUTDOWN_ENBL = 13,
        DACQ_EXCP_DISABLE = 14,
        DACQ_EXCP_LPB = 15,
    }
}
