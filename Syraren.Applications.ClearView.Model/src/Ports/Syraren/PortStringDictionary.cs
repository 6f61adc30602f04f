/*
 * Holds the lookup strings used to find the vendor's serial devices: two regexes, WMI queries
 * against Win32_PnPEntity and device-watcher filter strings. Each query family has one form that
 * matches every device of the vendor ID and two narrower forms for SC hub and diagnostic product
 * IDs. PortProvider passes each device-watcher filter together with its matching registry query to
 * SystemPorts. VidPidRegex captures two groups of four digits each. ComRegex captures the port
 * name inside parentheses, so "USB Serial Device (COM7)" yields "COM7".
 */
using System.Collections.Generic;
namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
	/// <summary>
	/// A struct with no instance members; the static readonly field is initialised once per
	/// process, and the dictionary it refers to can still be changed by any code that holds it.
	/// </summary>
	internal struct PortStringDictionary
	{
		/// <summary>
		/// Dictionary contains all port identification strings.
		///
		/// In general the registry strings are designed to work with the WMI Query. 
		/// The WMI query uses some not-like wildcards which can be used to find a port 
		/// by VID and PID, but only PID, does not have quotes around any part.
		///
		/// The device watcher strings are designed to work with the the Device Watcher
		/// UI Property Store. The Device Watcher utilizes a different subset of strings
		/// but unfortunately they are not queryable by VID/PID. 
		///
		/// To use either of these strings we must have a listing of currently USB serial
		/// ports using MSCOMM.
		/// </summary>
		public static readonly Dictionary<PortStringKey, string> PortStrings = new()
		{
			{ PortStringKey.VID_PID_REGEX, "VID_(\\d\\d\\d\\d)&PID_(\\d\\d\\d\\d)" },
			{ PortStringKey.COM_REGEX, "\\((COM\\d+)\\)" },

			{ PortStringKey.SYRAREN_DEVICE_REGISTRY_SEARCH, "SELECT Name, DeviceID FROM Win32_PnPEntity " +
			                                            "WHERE DeviceID LIKE '%VID_2890%' " +
			                                            "AND ClassGuid = \"{4d36e978-e325-11ce-bfc1-08002be10318}\"" },

			{ PortStringKey.SYRAREN_SC_HUB_REGISTRY_SEARCH, "SELECT Name, DeviceID FROM Win32_PnPEntity " +
			                                           "WHERE DeviceID LIKE '%VID_2890%' " +
			                                           "AND ClassGuid = \"{4d36e978-e325-11ce-bfc1-08002be10318}\" " +
			                                           "AND DeviceID LIKE '%PID_0213%'" },

			{ PortStringKey.SYRAREN_DIAGNOSTIC_PORT_REGISTRY_SEARCH, "SELECT Name, DeviceID FROM Win32_PnPEntity " +
			                                                    "WHERE DeviceID LIKE '%VID_2890%' " +
			                                                    "AND ClassGuid = \"{4d36e978-e325-11ce-bfc1-08002be10318}\" " +
			                                                    "AND (DeviceID LIKE '%PID_0201%' " +
			                                                    "OR DeviceID LIKE '%PID_0401%' " +
			                                                    "OR DeviceID LIKE '%PID_8023%')"},


			{ PortStringKey.SYRAREN_COM_DEVICE_SEARCH, "System.Devices.InterfaceClassGuid:=\"{4d36e978-e325-11ce-bfc1-08002be10318}\" " +
			                                       "AND System.Devices.DeviceInstanceId:~=VID_2890" },

			{ PortStringKey.SYRAREN_SC_HUB_COM_DEVICE_SEARCH, "System.Devices.InterfaceClassGuid:=\"{4d36e978-e325-11ce-bfc1-08002be10318}\" " +
			                                         "AND System.Devices.DeviceInstanceId:~=VID_2890 " +
			                                         "AND System.Devices.DeviceInstanceId:~=PID_0213" },

			{ PortStringKey.SYRAREN_DIAGNOSTIC_COM_DEVICE_SEARCH, "System.Devices.DeviceInstanceId:~=VID_2890 " +
			                                                 "AND (System.Devices.DeviceInstanceId:~=PID_0201 " +
			                                                 "OR System.Devices.DeviceInstanceId:~=PID_0401 " +
			                                                 "OR System.Devices.DeviceInstanceId:~=PID_8023)" },
		};
	}
}
