/*
 * Shows a monitor variable parameter whose label is the description of the scope variable matching
 * the parameter's numeric value. The constructor subscribes MonVarValue_Changed to this object's
 * own value-changed event, so the label follows every value change. Values not yet in
 * ScopeVM.ScopeVariableDetails are first added to that list as internal entries. LabelUpdate is
 * empty, so only this handler sets the label.
 */
using System.Linq;

using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Scope;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    /// <summary>
    /// Implementation for class of mon var parameter
    /// </summary>
    internal class MonVarParamVM : ParameterVM<ushort>
    {
        /// <summary>
        /// Creates a view model for a monitor variable parameter.
        /// </summary>
        public MonVarParamVM(ParamApplication<ushort> parameter, string parameterName, IUnitDisplay unitDisplay, IUnitConverter<ushort> unitConverter, string formatString = null)
            : base(parameter, parameterName, unitDisplay, unitConverter, formatString)
        {
            m_valueChangedEvent.AddHandler(MonVarValue_Changed);
            // Runs once by hand so the label matches the value present at construction, before any
            // change event arrives.
            MonVarValue_Changed(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// The Any check ensures the First call below always finds a match and cannot throw.
        /// Example: a value of 57 with no entry adds "Internal Mode: 57" in the Internal group, and
        /// that text becomes the label.
        /// </summary>
        private void MonVarValue_Changed(object sender, System.EventArgs args)
        {
            // Add any unknown scope values to the list:
            if(!ScopeVM.ScopeVariableDetails.Any(v => v.VariableInt == m_parameter.Value))
            {
                ScopeVM.ScopeVariableDetails.Add(
                    new ScopeVariableInfo((Model.Nodes.Scope.ScopeVariablesEnum)m_parameter.Value,
                    $"Internal Mode: {m_parameter.Value}", ScopeVariableGroup.Internal));
            }
            var detail = ScopeVM.ScopeVariableDetails.First(x => x.VariableInt == m_parameter.Value);
            SetProperty(ref m_label, detail.Description);
        }

        /// <summary>
        /// The implementation of the label update logic.
        /// </summary>
        protected override void LabelUpdate()
        {
        }

        /// <summary>
        /// Dispose true
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Guard makes a second Dispose call do nothing, so the handler is never removed twice.
            if (!IsDisposed)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    // Only on managed disposal, after the base has run its own cleanup.
                    m_valueChangedEvent.RemoveHandler(MonVarValue_Changed);
                }
            }
        }
    }
}
