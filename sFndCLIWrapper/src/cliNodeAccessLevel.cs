/*
 * Levels count up from READ_ONLY at 0 through TUNE and FULL to FACTORY at 3, each allowing more
 * writes than the one below.
 */
namespace sFndCLIWrapper
{
    /// <summary>
    /// The cliNodeAccessLevel enumeration contains values that represents node (cliINode) access levels.
    /// </summary>
    public enum cliNodeAccessLevel
    {
        READ_ONLY = 0,      // cannot write any registers
        TUNE,               // can write tuning registers, but ame restrictions on safety
        FULL,               // cannot clear flash parameters
        FACTORY,            // can clear flashparameters
    }
}
