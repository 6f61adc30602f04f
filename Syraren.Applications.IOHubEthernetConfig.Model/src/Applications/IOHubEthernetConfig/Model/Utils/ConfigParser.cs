/*
 * Reads an INI hub or group configuration file into a GroupConfig that maps node ids to per-node
 * parameter sets. A file with a "System Config" section names one section per node through keys
 * such as Node00, and each node may have a matching motor-info section. Any other file must hold
 * exactly one section, which is stored as node 0. Each key is looked up as a motor or hub drive
 * parameter, and unknown keys or null values are logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Syraren.Applications.IOHubEthernetConfig.Model.Config;
using Syraren.Applications.IOHubEthernetConfig.Model.Parameter;
using Syraren.Utilities.Logging;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Utils;

public static class ConfigParser
{
    /// <summary>
    /// A later section overwrites earlier values for the same parameter, so motor-info values take
    /// precedence over the node section's. For parameters not typed as string, only the text before
    /// the first tab is kept: "1500\tspeed" becomes "1500".
    /// </summary>
    private static void LoadSection(ref IDictionary<IDriveParameter, string> results,
        IConfigSection parent, NodeType type)
    {
        foreach (var entry in parent)
        {
            var configParam = entry.Key;
            var driveParam = type == NodeType.Motor
                ? DriveParams.GetMotorParameterByName(configParam)
                : DriveParams.GetHubParameterByName(configParam);

            if (driveParam == null)
            {
                TekLogger.LogWarn($"Unknown parameter {configParam} in section {parent.Name}");
                continue;
            }

            var value = entry.Value;
            if (value == null)
            {
                TekLogger.LogWarn($"{configParam} has no associated value in section {parent.Name}");
                continue;
            }

            if (driveParam.Type != typeof(string))
                value = value.Split('\t')[0];

            results[driveParam] = value;
        }
    }

    /// <summary>
    /// Motor-info keys are merged in only for motor nodes.
    /// </summary>
    private static NodeConfig LoadNodeSection(IConfigSection nodeSection,
        IConfigSection? motorInfoSection, NodeType type)
    {
        IDictionary<IDriveParameter, string> results = new Dictionary<IDriveParameter, string>();
        LoadSection(ref results, nodeSection, type);

        if (motorInfoSection is not null && type == NodeType.Motor)
            LoadSection(ref results, motorInfoSection, NodeType.Motor);

        return new NodeConfig(results);
    }

    /// <summary>
    /// Throws ArgumentException when the system section has no NumNodes key, or when a file without
    /// a system section holds other than exactly one section.
    /// </summary>
    public static GroupConfig ParseConfig(string filePath)
    {
        var config = IniConfig.ParseConfig(filePath);

        // Check if config is a group config or a simple hub config
        var hasSystemConfigSection = config.GetSection(SYSTEM_CONFIG_SECTION, out var systemConfig);

        int numNodes;
        if (systemConfig is null)
        {
            numNodes = 1;
        }
        else
        {
            systemConfig.GetValue(NUM_NODES_KEY, out var numNodesStr);
            if (numNodesStr is null)
            {
                throw new ArgumentException($"[{SYSTEM_CONFIG_SECTION}] does not have key {NUM_NODES_KEY}");
            }

            numNodes = 4;
        }

        var curNodeId = 0;

        var results = new Dictionary<int, NodeConfig>();
        // With a system section, ids 0 through numNodes inclusive are tried. Without one, numNodes
        // is 1 and the loop runs once, for node 0.
        while ((hasSystemConfigSection && curNodeId <= numNodes) || curNodeId < numNodes)
        {
            string motorInfoSectionName = "";

            // Save current node id since we might increment it when parsing singleNodeConfig
            var nodeId = curNodeId;
            // Incremented before any of the continues below, so a missing node skips only its own
            // id instead of looping forever.
            curNodeId += 1;

            IConfigSection? singleNodeConfig;
            
            // Get the single node config                    
            if (hasSystemConfigSection && systemConfig is not null)
            {
                // For node 3 this builds the key "Node03". If its value is "Axis", the node
                // section is "Node03-Axis" and the motor-info section is "03-Motor Info".
                var nodeKey = string.Format(CultureInfo.InvariantCulture, NODE_KEY_FORMAT, nodeId);
                systemConfig.GetValue(nodeKey, out var nodeSectionName);
                if (nodeSectionName is null) continue;
                var nodeSectionKey = string.Format(CultureInfo.InvariantCulture,
                    GROUP_CONFIG_NODE_SECTION_FORMAT, nodeKey, nodeSectionName);
                config.GetSection(nodeSectionKey, out singleNodeConfig);
                if (singleNodeConfig is null)
                {
                    TekLogger.LogWarn($"No node section found for node ${nodeSectionKey}");
                    continue;
                }

                motorInfoSectionName = string.Format(CultureInfo.InvariantCulture, MOTOR_INFO_SECTION_FORMAT, nodeId);
            }
            else
            {
                var sectionNames = config.GetSectionNames();
                if (sectionNames.Count != 1) throw new ArgumentException("Invalid hub file");
                var sectionName = sectionNames.ElementAt(0);
                config.GetSection(sectionName, out singleNodeConfig);
                if (singleNodeConfig is null)
                {
                    TekLogger.LogWarn($"No node section found for node ${sectionName}");
                    continue;
                }
            }

            // Get Motor Info section
            config.GetSection(motorInfoSectionName, out var motorInfoSection);

            // A node is parsed as a motor only when its motor-info section was found; otherwise
            // its keys are looked up as hub parameters.
            results[nodeId] = LoadNodeSection(singleNodeConfig, motorInfoSection,
                motorInfoSection is not null ? NodeType.Motor : NodeType.Hub);
        }

        return new GroupConfig(filePath, results);
    }

    private static readonly string SYSTEM_CONFIG_SECTION = "System Config";
    private static readonly string NUM_NODES_KEY = "NumNodes";
    private static readonly CompositeFormat NODE_KEY_FORMAT = CompositeFormat.Parse("Node{0:00}");

    private static readonly CompositeFormat GROUP_CONFIG_NODE_SECTION_FORMAT =
        CompositeFormat.Parse("{0}-{1}");

    private static readonly CompositeFormat MOTOR_INFO_SECTION_FORMAT = CompositeFormat.Parse("{0:00}-Motor Info");

    private enum NodeType
    {
        Hub,
        Motor
    }
}
