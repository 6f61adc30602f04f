/*
 * Keys for PortStringDictionary.PortStrings, which holds exactly one string for each of these
 * values.
 */
namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    internal enum PortStringKey
    {
        VID_PID_REGEX,
        COM_REGEX,
        SYRAREN_DEVICE_REGISTRY_SEARCH,
        SYRAREN_SC_HUB_REGISTRY_SEARCH,
        SYRAREN_DIAGNOSTIC_PORT_REGISTRY_SEARCH,
        SYRAREN_COM_DEVICE_SEARCH,
        SYRAREN_SC_HUB_COM_DEVICE_SEARCH,
        SYRAREN_DIAGNOSTIC_COM_DEVICE_SEARCH
    }
}
