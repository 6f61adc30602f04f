/*
 * Holds one scope variable's number, amplitude and filter, each notifying on change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.Model.Nodes.Scope
{
  public class ScopeVariableSettings : ObservableObject, ISerializable
  {
    private ushort m_variable;
    private double m_amplitude;
    private double m_filter;

    public ScopeVariableSettings()
    {
      ApplyDefaults();
    }

    public void ApplyDefaults()
    {
      // Writes the field directly, so no notification fires; only Variable is reset to 27, while
      // Amplitude and Filter keep their values, which are 0 on a new instance.
      m_variable = 27;
    }

    public ushort Variable
    {
      get => m_variable;
      set => SetProperty(ref m_variable, value);
    }

    public double Amplitude
    {
      get => m_amplitude;
      set => SetProperty(ref m_amplitude, value);
    }

    public double Filter
    {
      get => m_filter;
      set => SetProperty(ref m_filter, value);
    }
  }
}
