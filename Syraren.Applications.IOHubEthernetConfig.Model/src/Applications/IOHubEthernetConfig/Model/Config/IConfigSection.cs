using System.Collections;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Config;

/// <summary>
/// Represents a section in the ini configuration file.
/// Example:
/// [User Hub Config] << SectionName
/// Parameters0_Name="Move Speed"
/// Parameters0_OperationalLimits="28000000...600000000"
/// Parameters0_Type="UINT32"
/// Parameters0_Value="12300000"
/// Parameters0_Values="[28000000...600000000] Default = 28800000"
/// SectionVersion="1"
/// </summary>
public interface IConfigSection : IEnumerable<KeyValuePair<string, string?>>
{
    /// <summary>
    /// Gets the value of the specified parameter.
    /// </summary>
    /// <param name="key">The name of the parameter to retrieve</param>
    /// <param name="value">An out parameter that will hold the retrieved value. This value can be null or empty</param>
    /// <returns>True if the parameter exists. False otherwise</returns>
    bool GetValue(string key, out string? value);

    /// <summary>
    /// Gets the name of the section as specified in the configuration file.
    /// </summary>
    /// <returns>The section name in the config file</returns>
    string Name { get; }

    /// <summary>
    /// Checks if this section contains the specified key
    /// </summary>
    /// <param name="key">The parameter name to look for</param>
    /// <returns>True if the key exists in this section</returns>
    bool ContainsKey(string key);
}
