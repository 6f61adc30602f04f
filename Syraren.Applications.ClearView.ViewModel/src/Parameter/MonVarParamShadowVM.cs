/*
 * Buffers edits to the monitoring variable on top of MonVarParamVM. The setter stores the raw
 * typed text as the pending copy and the ValueValidate result as the shown shadow. CommitValue
 * hands the pending copy to the base Value setter. When the base class refreshes its display, the
 * new text replaces both strings.
 */
namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
  using Syraren.Applications.ClearView.Model.Events;
  using Syraren.Applications.ClearView.Model.Parameters;
  using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
  using Syraren.Applications.ClearView.ViewModel.Units.Display;

  using sFndCLIWrapper;

  /// <summary>
  /// This class is developed to facilitate the monitoring variable's value handling.
  /// </summary>
  internal class MonVarParamShadowVM : MonVarParamVM, IParamShadowVM
  {
    #region | Data Members |

    // local storage of parameter's displayable/edittable value
    private string m_shadowValue;
    // copy of the actual read/write value
    private string m_actualValue;

    #endregion

    #region | Constructors |

    public MonVarParamShadowVM(ParamApplication<ushort> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<ushort> unitConverter, string formatString = null)
        : base(parameter, parameterName, unitDisplay, unitConverter, formatString)
    {
      // Both strings start equal to the base Value, so committing without an edit writes back the
      // current text.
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
          // The pending copy is the text before validation, so a commit sends exactly what was
          // entered.
          m_actualValue = value;
          // ensure it's a valid value
          value = ValueValidate(value);
          SetProperty(ref m_shadowValue, value);
        }
        // Raised outside the lock with the validated text.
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
      // This is the only member here that writes to the base value.
      base.Value = m_actualValue;
    }

    #endregion

  }

}
