/*
 * Handles the monitoring amplitude, whose units come from the parameter's unit type and, for some
 * types, from a second required parameter. Units and UnitConverter are rebuilt from default
 * factories whenever the application parameter or the unit display reports a unit change, and
 * whenever UnitsUpdate runs. Writes and validation parse the text with GetAsT first. Validation
 * can then convert the checked number back to application units before formatting it.
 */
namespace Syraren.Applications.ClearView.ViewModel.Parameter {
  using sFndCLIWrapper;
  using Syraren.Applications.ClearView.Model.Events;
  using Syraren.Applications.ClearView.Model.Parameters;
  using Syraren.Applications.ClearView.ViewModel.Units;
  using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
  using Syraren.Applications.ClearView.ViewModel.Units.Display;
  using Syraren.Utilities.WeakEvents;
  using System;

  /// <summary>
  /// This class is developed to facilitate the MonitoringAmplitude's value handling.
  /// </summary>
  internal class MonAmplParamVM : NodeParameterVM<double>
  {
    #region | Data Members |

    private readonly ParamApplication<double> m_appParam;
    private readonly IParameterBase m_requiredParam;
    private bool m_disposed;

    #endregion


    #region | Constructors |

    public MonAmplParamVM(ParamApplication<double> parameter, string parameterName, IParameterBase requiredParam, IUnitDisplay unitDisplay, IUnitConverter<double> unitConverter, string formatString = null)
      : base(parameter, parameterName, unitDisplay, unitConverter, formatString, false) {
      m_appParam = parameter;
      m_requiredParam = requiredParam;
      m_appParam.UnitsChanged.AddHandler(Units_Changed);
      UnitDisplay.UnitsChanged.AddHandler(Units_Changed);
      // Run once here so Units and UnitConverter are set from the start.
      Units_Changed(this, EventArgs.Empty);
    }

    #endregion

    #region | Event Handling |

    // All three are used by Units_Changed, which the base constructor's UnitsUpdate already runs,
    // so they are set where they are declared.
    private readonly IUnitDisplayFactory m_displayFactory = new UnitDisplayFactoryDefault();
    private readonly IUnitDisplayStyle m_displayStyle = UnitDisplayStyleDefault.Instance;
    private readonly IUnitConverterFactory m_converterFactory = new UnitConverterFactoryDefault();

    private void Units_Changed(object sender, EventArgs args) {
      // Both handler shapes end in the string overload, which does not read its argument.
      Units_Changed(this, args.ToString());
    }

    private void Units_Changed(object sender, string args) {
      // determine the new units and converter
      var uDisp = m_displayFactory.CreateUnitDisplay(m_parameter.CliUnitTypes, m_displayStyle);
      // Application mode shows application units; any other mode shows drive units.
      if (ParamViewMode == ParamViewMode.Application) {
        Units = uDisp.Units;
      }
      else {
        Units = uDisp.DriveUnits;
      }
      IParameterBase param = null;
      // The converter gets the required parameter only when a required key exists for this unit
      // type. Otherwise null is passed, and the key that is found is not used.
      if (RequiredParamKeyProvider.LookupRequiredParam(m_parameter.CliUnitTypes, out ParameterKeys paramKey)) {
        param = m_requiredParam;
      }
      UnitConverter = m_converterFactory.CreateUnitConverter<double>(m_parameter.CliUnitTypes, param, m_displayStyle);
    }

    protected override void UnitsUpdate() {
      Units_Changed(this, EventArgs.Empty);
    }
    #endregion

    #region | Outside Interface |

    protected override void ValueSetRequest(string value)
    {
      double temp;
      if (GetAsT(value, out temp))
      {
        // Text that does not parse sends nothing and restores the display from the parameter
        // instead.
        m_parameter.ValueSetRequest(temp);
      }
      else
      {
        // revert the display to the current value of the parameter
        DisplayValueUpdate();
      }
    }

    public override string ValueValidate(string value)
    {
      double temp;
      if (GetAsT(value, out temp))
      {
        // The parameter checks the number first. In application mode the checked value is
        // converted to application units and then formatted. Unparsable text returns the current
        // Value unchanged.
        double validVal = m_parameter.ValueValidate(temp);

        // Ensure that we are using the right value
        if (ParamViewMode.Equals(ParamViewMode.Application))
        {
          validVal = UnitConverter.ToAppUnits(validVal);
        }

        return m_appValueFormatter(validVal);
      }
      // return the valid value
      return Value;
    }

    #endregion

    #region | Disposing |

    protected override void Dispose(bool disposing) {
      // The flag makes repeated calls do nothing.
      if (!m_disposed) {
        base.Dispose(disposing);

        // Handlers are removed only on an explicit dispose, matching the two subscriptions made in
        // the constructor.
        if (disposing) {
          // remove event listeners
          m_appParam.UnitsChanged.RemoveHandler(Units_Changed);
          UnitDisplay.UnitsChanged.RemoveHandler(Units_Changed);
        }
        m_disposed = true;
      }
    }

    #endregion

  }
}
