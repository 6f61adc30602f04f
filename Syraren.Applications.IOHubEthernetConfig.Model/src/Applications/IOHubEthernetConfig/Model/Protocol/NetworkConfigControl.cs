/*
 * Values for choosing static, BOOTP or DHCP network configuration.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Protocol;

public enum NetworkConfigControl
{
    Static = 0,
    BOOTP = 1,
    Dhcp = 2
}
