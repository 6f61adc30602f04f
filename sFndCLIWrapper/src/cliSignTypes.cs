/*
 * Sign handling values for cliIParamInfo.SignExtend: Unsigned is 0, Signed is 1 and PosOnly is 2.
 */
namespace sFndCLIWrapper
{
    /// <summary>
    /// The cliSignTypes enumeration contains values that specify parameter value types.
    /// </summary>
    public enum cliSignTypes 
    {
        Unsigned,
        Signed,
        PosOnly
    };
}
