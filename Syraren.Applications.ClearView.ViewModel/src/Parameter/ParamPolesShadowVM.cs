/*
 * Buffers edits to the motor pole or step angle value on top of ParamPolesVM. Edits go into a
 * shadow string and a pending copy. CommitValue sends the pending copy through the base Value
 * setter, where the step-angle conversion applies. The base constructor's display refresh and
 * later refreshes route through the shadow setter and replace both strings.
 */
namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
  using System;

  using Syraren.Applications.ClearView.Model.Events;
  using Syraren.Applications.ClearView.Model.Nodes;
  using Syraren.Applications.ClearView.Model.Parameters;
  using Syraren.Applications.ClearView.ViewModel.Field;
  using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
  using Syraren.Applications.ClearView.ViewModel.Units.Display;

  /// <summary>
  /// This class is developed to assist in handling motor poles
  /// </summary>
  internal class ParamPolesShadowVM<T> : ParamPolesVM<T>, IParamShadowVM where T : IConvertible, IComparable
  {
    #region | Data Members |

    // local storage of parameter's displayable/edittable value
    private string m_shadowValue;
    // copy of the actual read/write value
    private string m_actualValue;

    #endregion

    #region | Constructors |

    /// <summary>
    /// Uses the overload that takes a field factory, passing the shared FieldVMFactory instance for
    /// the motor-type field.
    /// </summary>
    internal ParamPolesShadowVM(INode node, INodeParameter<T> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<T> unitConverter, string formatString = null)
        : base(node, parameter, parameterName, unitDisplay, unitConverter, FieldVMFactory.Instance, formatString)
    {
      // Re-seeds both copies after the base constructor's refresh, so committing without an edit
      // writes back the current text.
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
          // No validation runs here, so the shadow shows the text as typed until the next display
          // refresh.
          SetProperty(ref m_shadowValue, value);
        }
        // Raised after the lock is released, even if the text did not change.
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
      // The stored text is converted to a pole count only at this point, by the base setter.
      base.Value = m_actualValue;
    }

    #endregion
  }

}
