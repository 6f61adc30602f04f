/*
 * Class numbers for each object the tool addresses, paired with the nested enums in AttributeIds,
 * plus a hub response code.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Protocol;

public enum ClassIds
{
    IdentityObject = 0x01,
    AsssemblyObject = 0x04,
    TcpObject = 0xF5,
    EthernetLinkObject = 0xF6,
    IoObject = 0x75,
    BoardObject = 0x69,
    MotorObject = 0x64,
    ExternalEncoderObject = 0x76,
}

public enum HubResponseCodes
{
    RESPV_CFG_RETRY = 0xC1
}
