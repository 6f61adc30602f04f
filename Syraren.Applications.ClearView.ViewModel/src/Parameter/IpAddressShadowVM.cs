/*
 * Adds a shadow layer to the dotted-address view model. Typed text is parsed into the 32-bit drive
 * form and back into a normalized dotted string, which is kept as the pending copy. The shadow
 * keeps the text exactly as typed. CommitValue sends the pending copy through the base Value
 * setter, and display refreshes overwrite both copies. A constructor flag can make the field
 * editable regardless of the base CanModify rule.
 */
namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
  using sFndCLIWrapper;

  using Syraren.Applications.ClearView.Model.Events;
  using Syraren.Applications.ClearView.Model.Parameters;
  using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
  using Syraren.Applications.ClearView.ViewModel.Units.Display;

  /// <summary>
  /// This class was developed to handle the hub's IP address and the subnet mask.
  /// Note: This class will never be shown in ParamViewMode.Drive
  /// </summary>
  internal class IpAddressShadowVM : IpAddressVM, IParamShadowVM
  {
    #region | Data Members |

    // local storage of parameter's displayable/edittable value
    private string m_shadowValue;
    // copy of the actual read/write value
    private string m_actualValue;

    // allows subnet masks to be modified at all times
    private readonly bool m_canModifyAlways;

    #endregion

    #region | Constructors |

    internal IpAddressShadowVM(INodeParameter<uint> parameter, bool isHub, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<uint> unitConverter, string formatString = null, bool canModifyAlways = false)
        : base(parameter, isHub, parameterName, unitDisplay, unitConverter, formatString) {
      // The base constructor has already run DisplayValueUpdate, which on this type goes through
      // the shadow setter; this re-seeds both copies from the base text.
      m_shadowValue = m_actualValue = base.Value;
      m_canModifyAlways = canModifyAlways;
    }

    #endregion

    #region | Outside Interface |

    protected override void ValueSetRequest(string value) {
      // Monitor locks are reentrant, so taking m_valueLock here and again inside the base override
      // does not block the same thread.
      lock (m_valueLock) {
        base.ValueSetRequest(value);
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

    public override string Value {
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
          m_actualValue = DriveValueToAppString(StringToDriveValue(value, m_isIpHub), m_isIpHub);
          SetProperty(ref m_shadowValue, value);
        }
        m_valueChangedEvent.Invoke(this, new ValueChangedEventArgs<string>(value));
      }
    }

    public void CommitValue()
    {
      base.Value = m_actualValue;
    }

    public override bool CanModify {
      get {
        // True if either the constructor flag was set or the base rule allows editing.
        return m_canModifyAlways || base.CanModify;
      }
    }

    #endregion
  }
}
