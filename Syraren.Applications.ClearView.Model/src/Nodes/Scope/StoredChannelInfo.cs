/*
 * Describes one stored channel trace: a display flag, a dictionary of double points, the variable
 * number and amplitude, text for units, label and variable, a vertical offset and a display
 * format. The constructor applies defaults, and most properties notify through SetProperty; Points
 * does not.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.Model.Nodes.Scope
{
  public class StoredChannelInfo : ObservableObject, ISerializable
  {
    private bool m_displayStoredTrace;
    private ushort m_variable;
    private double m_amplitude;
    private string m_units;
    private string m_label;
    private string m_variableString;
    private double m_visibleOffset;
    private string m_formatString;

    public StoredChannelInfo()
    {
      ApplyDefaults();
    }

    [MemberNotNull(nameof(m_displayStoredTrace), nameof(Points), nameof(m_variable), nameof(m_units), nameof(m_label), nameof(m_variableString),
      nameof(m_visibleOffset), nameof(m_formatString))]
    public void ApplyDefaults()
    {
      // Defaults go through the setters, so a repeat call notifies for changed values, except
      // Points and the format string, which change silently.
      DisplayStoredTrace = false;
      Points = new Dictionary<double, double>();
      Variable = 0;
      Amplitude = 0;
      // The text fields start as the placeholder "N/A" rather than null.
      Units = "N/A";
      Label = "N/A";
      VariableString = "N/A";
      VisibleOffset = 0;
      // A composite format: formatting 12345.67 gives "12,345.7", with the group and decimal marks
      // taken from the culture in use.
      m_formatString = "{0:#,##0.0}";
    }

    public bool DisplayStoredTrace
    {
      get => m_displayStoredTrace;
      [MemberNotNull(nameof(m_displayStoredTrace))]
      set => SetProperty(ref m_displayStoredTrace, value);
    }

    /// <summary>
    /// Keys are unique, so storing a second value at an existing key overwrites or fails rather
    /// than adding a point.
    /// </summary>
    public Dictionary<double, double> Points { get; set; }

    public ushort Variable
    {
      get => m_variable;
      [MemberNotNull(nameof(m_variable))]
      set => SetProperty(ref m_variable, value);
    }

    public double Amplitude
    {
      get => m_amplitude;
      [MemberNotNull(nameof(m_amplitude))]
      set => SetProperty(ref m_amplitude, value);
    }

    public string Units
    {
      get => m_units;
      [MemberNotNull(nameof(m_units))]
      set => SetProperty(ref m_units, value);
    }

    public string Label
    {
      get => m_label;
      [MemberNotNull(nameof(m_label))]
      set => SetProperty(ref m_label, value);
    }

    public string VariableString
    {
      get => m_variableString;
      [MemberNotNull(nameof(m_variableString))]
      set => SetProperty(ref m_variableString, value);
    }

    public double VisibleOffset
    {
      get => m_visibleOffset;
      [MemberNotNull(nameof(m_visibleOffset))]
      set
      {
        // NaN or infinite offsets become 0.
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
          value = 0;
        }

        SetProperty(ref m_visibleOffset, value);
      }
    }

    public string FormatString
    {
      get => m_formatString;
      [MemberNotNull(nameof(m_formatString))]
      set => SetProperty(ref m_formatString, value);
    }
  }
}
