/*
 * Read-only view of a parsed configuration file: named sections that can be looked up, tested or
 * enumerated.
 */
using System.Collections;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Config;

public interface IConfig : IEnumerable<KeyValuePair<string, IConfigSection>>
{
    string FilePath { get; }
    bool GetSection(string name, out IConfigSection? section);
    ICollection<string> GetSectionNames();
    bool ContainsSection(string name);
}
