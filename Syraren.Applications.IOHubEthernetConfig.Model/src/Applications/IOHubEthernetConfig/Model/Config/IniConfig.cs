/*
 * Parses an INI file into named sections of string key/value pairs and serves them through
 * IConfig. ParseConfig reads every line and uses the ConfigRegex patterns to sort it. It skips
 * comment lines, starts a new section at each header and stores entry lines into the current
 * section, then wraps the finished dictionary in an IniConfig. Section names and keys are matched
 * with the default case-sensitive string comparison.
 */
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Syraren.Applications.IOHubEthernetConfig.Model.Utils;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Config;

public class IniConfig : IConfig
{
    private readonly IDictionary<string, IConfigSection> m_sections;

    public static IConfig ParseConfig(string filePath)
    {
        // The whole file is read up front, so a missing or unreadable file throws before any
        // parsing.
        var lines = File.ReadAllLines(filePath);

        string? currentSectionName = null;
        var sections = new Dictionary<string, IConfigSection>();
        var currentSection = new Dictionary<string, string?>();

        foreach (var line in lines)
        {
            // Skip comments
            if (ConfigRegex.Comment().IsMatch(line))
            {
                continue;
            }

            var sectionMatch = ConfigRegex.SectionName().Match(line);
            if (sectionMatch.Success)
            {
                // Entries seen before the first header stay in currentSection and end up in the
                // first section, because the dictionary is only saved and swapped once a section
                // name exists.
                if (currentSectionName is not null)
                {
                    // This is the start of a new section, so save the old one
                    sections[currentSectionName] = new IniConfigSection(currentSectionName, currentSection);
                    // A fresh dictionary is needed because the saved section keeps a reference to
                    // the old one.
                    currentSection = [];
                }

                // A repeated section name later replaces the earlier section entirely rather than
                // merging keys.
                currentSectionName = sectionMatch.Groups["name"].Value;
                continue;
            }

            var valueMatch = ConfigRegex.ConfigEntry().Match(line);
            if (valueMatch.Success)
            {
                var key = valueMatch.Groups["key"].Value;
                var value = valueMatch.Groups["value"].Value;

                // A key repeated within a section keeps its last value; lines matching none of the
                // patterns are ignored.
                currentSection[key] = value;
            }
        }

        // With no header in the file, any entries are dropped and the config has no sections.
        if (currentSectionName is not null) // We had at least one section
        {
            // We may have hit EOF before hitting a new section boundary,
            // so save the last section.
            sections[currentSectionName] = new IniConfigSection(currentSectionName, currentSection);
        }

        return new IniConfig(filePath, sections);
    }

    private IniConfig(string filePath, IDictionary<string, IConfigSection> sections)
    {
        FilePath = filePath;
        m_sections = sections;
    }

    public string FilePath { get; }

    public bool ContainsSection(string name)
    {
        return m_sections.ContainsKey(name);
    }

    public ICollection<string> GetSectionNames()
    {
        // Returns the dictionary's own key collection rather than a copy.
        return m_sections.Keys;
    }

    public IEnumerator<KeyValuePair<string, IConfigSection>> GetEnumerator()
    {
        return m_sections.GetEnumerator();
    }

    public bool GetSection(string name, out IConfigSection? section)
    {
        return m_sections.TryGetValue(name, out section);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return m_sections.GetEnumerator();
    }

    private sealed class IniConfigSection : IConfigSection
    {
        private readonly IDictionary<string, string?> m_values;

        public IniConfigSection(string name, IDictionary<string, string?> values)
        {
            m_values = values;
            Name = name;
        }

        public string Name { get; }

        public bool GetValue(string key, out string? value)
        {
            return m_values.TryGetValue(key, out value);
        }

        public bool ContainsKey(string key)
        {
            return m_values.ContainsKey(key);
        }

        public IEnumerator<KeyValuePair<string, string?>> GetEnumerator()
        {
            return m_values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_values.GetEnumerator();
        }
    }
}
