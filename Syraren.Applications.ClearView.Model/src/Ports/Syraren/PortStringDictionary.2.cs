/*
 * Static lookup of the text patterns and device queries used for port discovery, keyed by
 * PortStringKey. The REGISTRY_SEARCH entries are WMI queries over Win32_PnPEntity, and the
 * COM_DEVICE_SEARCH entries are Windows device query filters. Both kinds match the same class GUID
 * and VID value, and the SC hub and diagnostic variants narrow further by PID.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    /// <summary>
    /// A struct used only as a holder for the static table; it has no instance state.
    /// </summary>
    internal struct PortStringDictionary
    {
        /// <summary>
        /// COM_REGEX captures "COM3" from "Device (COM3)", and VID_PID_REGEX captures the four
        /// digits after each of VID_ and PID_. The SC hub entries match one PID, and the diagnostic
        /// entries match either of two. PortProvider passes the device search first and the
        /// registry search second to SystemPorts.
        /// </summary>
        public static readonly Dictionary<PortStringKey, string> PortStrings = new Dictionary<PortStringKey, string>
        {
            { PortStringKey.VID_PID_REGEX,                              @"VID_(\d\d\d\d)&PID_(\d\d\d\d)" },
            { PortStringKey.COM_REGEX,                                  @"\((COM\d+)\)" },
            { PortStringKey.SYRAREN_DEVICE_REGISTRY_SEARCH,              @"SELECT Name, DeviceID FROM Win32_PnPEntity WHERE DeviceID LIKE '%VID_2890%' AND ClassGuid = ""{4d36e978-e325-11ce-bfc1-08002be10318}""" },
            { PortStringKey.SYRAREN_SC_HUB_REGISTRY_SEARCH,              @"SELECT Name, DeviceID FROM Win32_PnPEntity WHERE DeviceID LIKE '%VID_2890%' AND ClassGuid = ""{4d36e978-e325-11ce-bfc1-08002be10318}"" AND DeviceID LIKE '%PID_0213%'"},
            { PortStringKey.SYRAREN_DIAGNOSTIC_PORT_REGISTRY_SEARCH,     @"SELECT Name, DeviceID FROM Win32_PnPEntity WHERE DeviceID LIKE '%VID_2890%' AND ClassGuid = ""{4d36e978-e325-11ce-bfc1-08002be10318}"" AND (DeviceID LIKE '%PID_0201%' OR DeviceID LIKE '%PID_0401%')"},
            { PortStringKey.SYRAREN_COM_DEVICE_SEARCH,                   @"System.Devices.InterfaceClassGuid:=""{4d36e978-e325-11ce-bfc1-08002be10318}"" AND System.Devices.DeviceInstanceId:~=VID_2890" },
            { PortStringKey.SYRAREN_SC_HUB_COM_DEVICE_SEARCH,            @"System.Devices.InterfaceClassGuid:=""{4d36e978-e325-11ce-bfc1-08002be10318}"" AND System.Devices.DeviceInstanceId:~=VID_2890 AND System.Devices.DeviceInstanceId:~=PID_0213" },
            { PortStringKey.SYRAREN_DIAGNOSTIC_COM_DEVICE_SEARCH,        @"System.Devices.InterfaceClassGuid:=""{4d36e978-e325-11ce-bfc1-08002be10318}"" AND System.Devices.DeviceInstanceId:~=VID_2890 AND (System.Devices.DeviceInstanceId:~=PID_0201 OR System.Devices.DeviceInstanceId:~=PID_0401)" }
        };
    }
}
