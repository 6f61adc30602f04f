/*
 * The address and port that hub discovery sends its ListIdentity request to, read from the
 * program's settings file (INI, section "Discovery", keys Address and Port) and set on the device
 * manager's client. The shipped file points at this machine.
 */
using Syraren.Applications.IOHubEthernetConfig.Model.Config;

namespace Syraren.Applications.IOHubEthernetConfig.Model;

public static class DiscoverySetting
{
    public const string FILE_NAME = "IOHubEthernetConfig.ini";
    private const string SECTION = "Discovery";

    /// <summary>
    /// Throws when the file, its Discovery section or one of the keys is missing.
    /// </summary>
    public static void Apply(IDeviceManager deviceManager, string filePath)
    {
        var config = IniConfig.ParseConfig(filePath);
        if (!config.GetSection(SECTION, out var section) || section is null)
            throw new ArgumentException($"[{SECTION}] is missing in {filePath}");
        if (!section.GetValue("Address", out var address) || !section.GetValue("Port", out var port)
            || address is null || port is null)
            throw new ArgumentException($"[{SECTION}] needs Address and Port in {filePath}");

        deviceManager.Client.IPAddress = address.Trim();
        deviceManager.Client.TargetUDPPort = ushort.Parse(port.Trim(), System.Globalization.CultureInfo.InvariantCulture);
    }
}
