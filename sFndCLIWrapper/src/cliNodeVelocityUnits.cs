/*
 * Velocity unit choices for VelUnit: RPM is 0 and COUNTS_PER_SEC is 1.
 */
namespace sFndCLIWrapper
{
    /// <summary>
    /// cliNodeVelocityUnits enumeration contains values that represents velocity units.
    /// </summary>
    public enum cliNodeVelocityUnits 
    {
        RPM,
        COUNTS_PER_SEC
    };
}
