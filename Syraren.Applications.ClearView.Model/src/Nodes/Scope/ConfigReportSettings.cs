/*
 * Keeps an expanded flag per configuration report section, keyed by heading text; the constructor
 * calls ApplyDefaults, so new instances start with every listed section expanded.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.Model.Nodes.Scope
{
  public class ConfigReportSettings : ObservableObject, ISerializable
  {
    public ConfigReportSettings()
    {
      ApplyDefaults();
    }

    [MemberNotNull(nameof(ExpansionStates))]
    public void ApplyDefaults()
    {
      // Assigns a fresh dictionary rather than clearing the old one; keys compare case-sensitively
      // and include the trailing colon, so lookups must match exactly.
      ExpansionStates = new Dictionary<string, bool>()
      {
        { "Port Information:", true },
        { "File Information:", true },
        { "Drive Information:", true },
        { "Exception History:", true },
        { "Motor Information:", true },
        { "Commutation Startup:", true },
        { "Tuning Information:", true },
        { "Foldback Information:", true },
        { "Monitor Port:", true },
        { "Special Functions:", true },
        { "Safety Setup:", true },
        { "Configuration Settings:", true },
        { "Motion Constraints:", true },
        { "Homing Information:", true },
        { "I/O Information:", true },
        { "Status Information:", true },
        { "Mode Information:", true },
        { "Miscellaneous:", true },
        { "Software Version Information:", true },
      };
    }

    /// <summary>
    /// The public setter and edits to entries raise no change notification.
    /// </summary>
    public Dictionary<string, bool> ExpansionStates { get; set; }
  }
}
