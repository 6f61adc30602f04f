/*
 * Holds parsed configuration as read-only wrappers: GroupConfig maps node numbers to a NodeConfig
 * and records the source file path, and each NodeConfig maps drive parameters to their raw text
 * values. ConfigRegex supplies the generated patterns for comment lines, section headers and key =
 * value entries. Enumeration and TryGetValue pass straight to the wrapped dictionaries, which are
 * kept by reference, so later changes to the caller's dictionary show through.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Utils
{
    public class GroupConfig(string filePath, IDictionary<int, NodeConfig> nodeConfigs) : IEnumerable<KeyValuePair<int,NodeConfig>>
    {
        public IEnumerator<KeyValuePair<int, NodeConfig>> GetEnumerator()
        {
            return m_nodeConfigs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_nodeConfigs.GetEnumerator();
        }

        public bool TryGetValue(int key, out NodeConfig config)
        {
            return m_nodeConfigs.TryGetValue(key, out config);
        }

        public string FilePath { get; } = filePath;
        private readonly IDictionary<int, NodeConfig> m_nodeConfigs = nodeConfigs;
    }

    public class NodeConfig(IDictionary<IDriveParameter, string> parameterValues) : IEnumerable<KeyValuePair<IDriveParameter, string>>
    {
        public IEnumerator<KeyValuePair<IDriveParameter, string>> GetEnumerator()
        {
            return m_parameterValues.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_parameterValues.GetEnumerator();
        }

        public bool TryGetValue(IDriveParameter param, out string result)
        {
            return m_parameterValues.TryGetValue(param, out result);
        }

        private readonly IDictionary<IDriveParameter, string> m_parameterValues = parameterValues;
    }

    public static partial class ConfigRegex
    {
        /// <summary>
        /// Matches only lines whose very first character is ';' or '#'; a comment after leading
        /// whitespace does not match.
        /// </summary>
        [GeneratedRegex(@"^[;#].*")]
        public static partial Regex Comment();
        /// <summary>
        /// Not anchored and greedy, so the name runs to the last ']' on the line: "[a] x [b]"
        /// captures "a] x [b".
        /// </summary>
        [GeneratedRegex(@"\[(?<name>[\S\s]*)\]")]
        public static partial Regex SectionName();
        /// <summary>
        /// The key must end in a non-space character and exactly one space must follow '=': "Speed
        /// = 100" gives key "Speed" and value "100", "Speed=100" does not match, and "a = b = c"
        /// gives key "a = b" because the key is greedy.
        /// </summary>
        [GeneratedRegex(@"(?<key>[\S\s]*[\S])[\s]*=[ ](?<value>[\S\s]*)")]
        public static partial Regex ConfigEntry();
    }
}
