/*
 * Four settings a parameter can carry: Allowed, Sometimes, Never and Network.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Parameter;

public enum ModificationSetting
{
    Allowed,
    Sometimes,
    Never,
    Network
}
