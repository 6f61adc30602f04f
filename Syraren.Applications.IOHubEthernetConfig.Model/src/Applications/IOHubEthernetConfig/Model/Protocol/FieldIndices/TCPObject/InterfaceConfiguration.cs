/*
 * Byte offsets of address, mask and gateway within TCPObject's InterfaceConfiguration attribute.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Protocol.FieldIndices.TCPObject;

public enum InterfaceConfiguration
{
    IpAddress = 0x00,
    NetworkMask = 0x04,
    GatewayAddress = 0x08
}
