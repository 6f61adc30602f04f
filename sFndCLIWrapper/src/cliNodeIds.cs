/*
 * Node type identifiers with explicit codes; the set is sparse, with 0x08 and then 0x0b through
 * 0x12, so the values between are unnamed.
 */
namespace sFndCLIWrapper
{
    /// <summary>
    /// The cliNodeIds enumeration contains values that identify node types.
    /// </summary>
    public enum cliNodeIds 
    {
        NODEID_MD = 0x08,
        NODEID_CP = 0x0b,
        NODEID_CS = 0x0c,
        NODEID_I6 = 0x0d,
        NODEID_GS = 0x0e,
        NODEID_EC = 0x0f,
        NODEID_IP_NATIVE = 0x10,
        NODEID_IP_HUB = 0x11,
        NODEID_IP = 0x12 
    };
}
