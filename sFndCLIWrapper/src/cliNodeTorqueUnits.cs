/*
 * Torque unit choices for TrqUnit: PCT_MAX is 0 and AMPS is 1.
 */
namespace sFndCLIWrapper
{
    /// <summary>
    /// cliNodeTorqueUnits enumeration contains values that represents torque units.
    /// </summary>
    public enum cliNodeTorqueUnits
    {
        PCT_MAX,
        AMPS
    };
}
