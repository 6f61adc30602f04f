/*
 * Names the protocol's object classes as static readonly strings, from identity, assembly, TCP and
 * Ethernet link through I/O and board to the motor and external encoder objects.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Protocol;

public static class ClassNames
{
    public static readonly string IdentityObject = "Identity Object";
    public static readonly string AssemblyObject = "Assembly Object";
    public static readonly string TcpObject = "TCP Object";
    public static readonly string EthernetLinkObject = "Ethernet Link Object";
    public static readonly string IoObject = "I/O Object";
    public static readonly string BoardObject = "Board Object";
    
    public static readonly string MotorObject = "Motor Object";
    public static readonly 
        string ExternalEncoderObject = "External Encoder Object";
}
