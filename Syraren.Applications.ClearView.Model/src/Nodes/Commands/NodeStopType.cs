/*
 * Stop codes grouped into motion stops, emergency stops, disables and one combined code. The EStop
 * numbers are the same as those in EStopType.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    /// <summary>
    /// Enumeration listing possible ways a drive can stop. Can be used with
    /// Node.Params.RuntimeActionFlags.Value to perform NodeStops
    /// </summary>
    public enum NodeStopType
    {
        // Motion Stop
        Abrupt = 0,
        Ramp = 1,
        AfterCycle = 2,
        Ignore = 3,
        /// <summary>
        /// Members are not in numeric order: Quiet (64) is listed before RampAtDecel (4), so sort
        /// by value rather than by position.
        /// </summary>
        Quiet = 64,
        RampAtDecel = 4,

        // Estop
        EStopAbrupt = 16,
        EStopRamp = 17,
        EStopRampAtDecel = 20,

        // Disable
        DisableAbrupt = 128,
        DisableRamp = 129,
        DisableRampAtDecel = 132,

        // EStop and Disable
        EStopDisableRamp = 145
    }
}
