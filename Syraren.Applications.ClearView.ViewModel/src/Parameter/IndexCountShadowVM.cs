/*
 * Keeps an editable shadow of the index count on top of IndexCountVM. The Value setter only stores
 * an edit, both as the shown text and as a pending copy. CommitValue then hands the pending copy
 * to the base Value setter. Whenever the base class refreshes its display, both strings are
 * overwritten, so an edit that has not been committed is replaced.
 */
namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
  using Syraren.Applications.ClearView.Model.Events;
  using Syraren.Applications.ClearView.Model.Parameters;
  using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
  using Syraren.Applications.ClearView.ViewModel.Units.Display;

  using sFndCLIWrapper;

  /// <summary>
  /// This class was developed to handle the index count.
  /// </summary>
  internal class IndexCountShadowVM : IndexCountVM, IParamShadowVM
  {
    #region | Data Members |

    // local storage of parameter's displayable/edittable value
    private string m_shadowValue;
    // copy of the actual read/write value
    private string m_actualValue;

    #endregion

    #region | Constructors |

    public IndexCountShadowVM(INodeParameter<int> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<int> unitConverter, string formatString = null)
        : base(parameter, parameterName, unitDisplay, unitConverter, formatString)
    {
      // Both copies start from the base class's Value, so committing without an edit writes back
      // the text last taken from the display.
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
          m_actualValue = value;
          SetProperty(ref m_shadowValue, value);
        }
        // Raised after the lock is released, and raised even when SetProperty found the text
        // unchanged.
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
      // The pending copy reaches the parameter only through this call; the setter above never
      // touches the parameter.
      base.Value = m_actualValue;
    }

    #endregion
  }
}
