/*
 * Acceleration unit choices for AccUnit, numbered implicitly: RPM_PER_SEC is 0 and COUNTS_PER_SEC2
 * is 1.
 */
namespace sFndCLIWrapper
{
    /// <summary>
    /// cliNodeAccelerationUnits enumeration contains values that represents  acceleration units.
    /// </summary>
    public enum cliNodeAccelerationUnits
    {
        RPM_PER_SEC,
        COUNTS_PER_SEC2
    };
}
