/*
 * Holds a scope's trigger, time base, channel visibility and offsets, cursor positions,
 * stored-trace info and per-channel variable settings. The constructor calls ApplyDefaults, which
 * assigns through the setters. Most properties notify through SetProperty, but TriggerMode,
 * Trigger, TriggerLevelCh2, the stored channel infos and the variable dictionary's entries change
 * silently. Setters clamp the time base and replace non-finite offsets, and channel 2 reads as
 * visible only while it is enabled.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.Model.Nodes.Scope
{
  public class ScopeSettings : ObservableObject, ISerializable
  {
    private int m_triggerPosnPercent;
    private int m_timeBase;
    private bool m_ch1Visible;
    private bool m_ch2Visible;
    private bool m_ch2Enabled;
    private bool m_cursorsXVisible;
    private bool m_cursorsYVisible;
    private bool m_storedReadingsVisible;
    private double m_cursorX1Time;
    private double m_cursorX2Time;
    private double m_cursorY1Position;
    private double m_cursorY2Position;
    private double m_channel1VisibleOffset;
    private double m_channel2VisibleOffset;
    /// <summary>
    /// Uses ushort keys; ApplyDefaults creates keys 0 and 1, each with an empty list.
    /// </summary>
    private IDictionary<ushort, IList<ScopeVariableSettings>> m_scopeVariableSettings;

    public ScopeSettings()
    {
      ApplyDefaults();
    }

    [MemberNotNull(nameof(TriggerMode), nameof(Trigger), nameof(TriggerPosnPercent), nameof(TriggerLevelCh2), nameof(TimeBase),
                    nameof(Channel2Enabled), nameof(CursorsXVisible), nameof(CursorsYVisible), nameof(StoredReadingsVisible),
                    nameof(StoredCh1Info), nameof(StoredCh2Info), nameof(CursorX1Time), nameof(CursorX2Time), nameof(CursorY1Position),
                    nameof(CursorY2Position), nameof(m_scopeVariableSettings))]
    public void ApplyDefaults()
    {
      // Called again on a live instance, notifying setters raise events only for values that
      // change; the variable dictionary is written to the field directly and the stored infos are
      // replaced, so those changes raise no notification.
      TriggerMode = 0;
      Trigger = 0;
      TriggerPosnPercent = 10;
      TriggerLevelCh2 = 0;
      Channel1Visible = true;
      // Channel2Visible is cleared before Channel2Enabled; if Channel2Enabled was already false
      // its setter does not touch visibility, so clearing it here keeps the backing flag false
      // either way.
      Channel2Visible = false;
      Channel1VisibleOffset = 0;
      Channel2VisibleOffset = 0;
      Channel2Enabled = false;
      CursorsXVisible = false;
      CursorsYVisible = false;
      StoredReadingsVisible = false;
      TimeBase = 1000;
      CursorX1Time = 1000;
      CursorX2Time = 7000;
      CursorY1Position = double.NaN;
      CursorY2Position = double.NaN;
      m_scopeVariableSettings = new Dictionary<ushort, IList<ScopeVariableSettings>>()
      {
        { 0, new List<ScopeVariableSettings>() },
        { 1, new List<ScopeVariableSettings>() },
      };

      StoredCh1Info = new StoredChannelInfo();
      StoredCh2Info = new StoredChannelInfo();
    }

    public int TriggerMode { get; set; }

    public int Trigger { get; set; }

    public int TriggerPosnPercent
    {
      get => m_triggerPosnPercent;
      set => SetProperty(ref m_triggerPosnPercent, value);
    }

    public double TriggerLevelCh2 { get; set; }

    public int TimeBase
    {
      get => m_timeBase;
      set
      {
        // Clamps into 1..4000 before storing: 0 becomes 1, 5000 becomes 4000, 2500 is kept.
        if (value < 1) { value = 1; }
        if (value > 4000) { value = 4000; }

        SetProperty(ref m_timeBase, value);
      }
    }

    public bool Channel1Visible
    {
      get => m_ch1Visible;
      set => SetProperty(ref m_ch1Visible, value);
    }

    public double Channel1VisibleOffset
    {
      get => m_channel1VisibleOffset;
      set
      {
        // NaN or infinite input is stored as 0, keeping the offset finite.
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
          value = 0;
        }

        SetProperty(ref m_channel1VisibleOffset, value);
      }
    }

    public bool Channel2Visible
    {
      // Reads false whenever channel 2 is disabled, regardless of the backing flag.
      get => m_ch2Visible && Channel2Enabled;
      set => SetProperty(ref m_ch2Visible, value);
    }

    public double Channel2VisibleOffset
    {
      get => m_channel2VisibleOffset;
      set
      {
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
          value = 0;
        }

        SetProperty(ref m_channel2VisibleOffset, value);
      }
    }

    public bool Channel2Enabled
    {
      get => m_ch2Enabled;
      set
      {
        // SetProperty returns true only on an actual change, so visibility follows transitions
        // alone: enabling sets the backing visible flag true, disabling sets it false, and
        // re-setting the same value leaves it untouched.
        if (SetProperty(ref m_ch2Enabled, value))
        {
          Channel2Visible = Channel2Enabled;
        }
      }
    }

    public bool CursorsXVisible
    {
      get => m_cursorsXVisible;
      set => SetProperty(ref m_cursorsXVisible, value);
    }

    public bool CursorsYVisible
    {
      get => m_cursorsYVisible;
      set => SetProperty(ref m_cursorsYVisible, value);
    }

    public bool StoredReadingsVisible
    {
      get => m_storedReadingsVisible;
      set => SetProperty(ref m_storedReadingsVisible, value);
    }

    public StoredChannelInfo StoredCh1Info { get; set; }

    public StoredChannelInfo StoredCh2Info { get; set; }

    public double CursorX1Time
    {
      get => m_cursorX1Time;
      set => SetProperty(ref m_cursorX1Time, value);
    }

    public double CursorX2Time
    {
      get => m_cursorX2Time;
      set => SetProperty(ref m_cursorX2Time, value);
    }

    public double CursorY1Position
    {
      get => m_cursorY1Position;
      set => SetProperty(ref m_cursorY1Position, value);
    }

    public double CursorY2Position
    {
      get => m_cursorY2Position;
      set => SetProperty(ref m_cursorY2Position, value);
    }

    /// <summary>
    /// Replacing the dictionary notifies, but the replacement need not contain keys 0 and 1, and
    /// edits to its lists raise nothing.
    /// </summary>
    public IDictionary<ushort, IList<ScopeVariableSettings>> ChannelVarSpecificSettings
    {
      get => m_scopeVariableSettings;
      set => SetProperty(ref m_scopeVariableSettings, value);
    }
  }
}
