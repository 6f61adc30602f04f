/*
 * Labels the monitoring-variable parameter with the description of the matching scope variable. A
 * handler on the view model's own value-changed event looks the current number up in
 * ScopeVM.ScopeVariableDetails. If no entry has that number, it adds an Internal entry first. It
 * then writes the description into the label. LabelUpdate is overridden to do nothing, so the base
 * class does not replace that label.
 */
namespace Syraren.Applications.ClearView.ViewModel.Parameter {
  using sFndCLIWrapper;
  using System;

  using Syraren.Applications.ClearView.Model.Events;
  using Syraren.Applications.ClearView.Model.Nodes.Scope;
  using Syraren.Applications.ClearView.Model.Parameters;
  using Syraren.Applications.ClearView.ViewModel.Scope;
  using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
  using Syraren.Applications.ClearView.ViewModel.Units.Display;
  using Syraren.Utilities.WeakEvents;
  using System.Linq;

  /// <summary>
  /// This class is developed to facilitate the monitoring variable's value handling.
  /// </summary>
  internal class MonVarParamVM : NodeParameterVM<ushort>
  {
    #region | Constructors |

    public MonVarParamVM(ParamApplication<ushort> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<ushort> unitConverter, string formatString = null)
      : base(parameter, parameterName, unitDisplay, unitConverter, formatString, false) {
      // Subscribed before the first call, so every later value change also refreshes the label.
      m_valueChangedEvent.AddHandler(MonVarValue_Changed);
      MonVarValue_Changed(this, EventArgs.Empty);
    }
    #endregion

    #region | Event Handling |

    private void MonVarValue_Changed(object sender, EventArgs args) {
      // An unknown value such as 77 gets an entry described as Internal Mode: 77 in the Internal
      // group. The entry stays in the list, so later lookups find it.
      if (!ScopeVM.ScopeVariableDetails.Any(v => v.VariableInt == m_parameter.Value)) {
        ScopeVM.ScopeVariableDetails.Add(new ScopeVariableInfo(
          (ScopeVariable)m_parameter.Value, 
          $"Internal Mode: {m_parameter.Value}",
          ScopeVariableGroup.Internal
          ));
      }
      // First cannot fail here, because the step above guarantees a match.
      var details = ScopeVM.ScopeVariableDetails.First(x => x.VariableInt == m_parameter.Value);
      SetProperty(ref m_label, details.Description);
    }

    protected override void LabelUpdate() {
      // there is no GUI path to update this, just use the "raw" value and not
      // the Reference Value
    }

    #endregion

    #region | Disposing |

    protected override void Dispose(bool disposing) {
      if (!m_disposed) {
        // The flag stops repeated disposal from unsubscribing twice.
        base.Dispose(disposing);

        if (disposing) {
          // remove event listeners
          m_valueChangedEvent.RemoveHandler(MonVarValue_Changed);
        }
        m_disposed = true;
      }
    }

    private bool m_disposed = false;
    #endregion

  }
}
