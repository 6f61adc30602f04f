/*
 * Layers an edit buffer over MonAmplParamVM. Value keeps two strings: the raw text the user typed
 * and the validated, formatted text shown back. Only CommitValue passes the raw text through the
 * base Value setter. Display refreshes from the base class replace both strings through the same
 * setter.
 */
namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
  using Syraren.Applications.ClearView.Model.Events;
  using Syraren.Applications.ClearView.Model.Parameters;
  using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
  using Syraren.Applications.ClearView.ViewModel.Units.Display;

  using sFndCLIWrapper;

  /// <summary>
  /// This class is developed to facilitate the MonitoringAmplitude's value handling.
  /// </summary>
  internal class MonAmplParamShadowVM : MonAmplParamVM, IParamShadowVM
  {
    #region | Data Members |

    // local storage of parameter's displayable/edittable value
    private string m_shadowValue;
    // copy of the actual read/write value
    private string m_actualValue;

    #endregion

    #region | Constructors |

    public MonAmplParamShadowVM(ParamApplication<double> parameter, string parameterName, INodeParameter<int> requiredParam, IUnitDisplay unitDisplay, IUnitConverter<double> unitConverter, string formatString = null)
        : base(parameter, parameterName, requiredParam, unitDisplay, unitConverter, formatString)
    {
      // Seeds both strings from the base Value, so a commit without edits writes back the current
      // text.
      m_shadowValue = m_actualValue = base.Value;
    }

    #endregion

    #region | Outside Interface |

    public override string Value
    {
      get
      {
        lock (m_valueLock)
        {
          return m_shadowValue;
        }
      }

      set
      {
        lock (m_valueLock)
        {
          // The pending copy keeps the unvalidated text, so CommitValue sends what was typed
          // rather than the validated form shown.
          m_actualValue = value;
          // ensure it's a valid value
          value = ValueValidate(value);
          SetProperty(ref m_shadowValue, value);
        }
        // Listeners receive the validated text, not the raw entry.
        m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(value));
      }
    }

    /// <summary>
    /// This method sets the value on the display 
    /// </summary>
    protected override void DisplayValueUpdate()
    {
      // get the display value on update
      base.DisplayValueUpdate();
      // then set the shadow with it
      Value = base.Value;
    }

    public void CommitValue()
    {
      base.Value = m_actualValue;
    }

    #endregion

  }

}
