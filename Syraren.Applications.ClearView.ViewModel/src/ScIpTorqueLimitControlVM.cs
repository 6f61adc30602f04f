/*
 * Exposes the node's max torque and its negative and positive torque limits, each formatted to one
 * decimal place, plus the effective limit in each direction. The constructor creates the three
 * parameter view models and routes their change events. A change to max torque refreshes both
 * effective limits, while each directional limit refreshes only its own. Dispose removes those
 * handlers and disposes the view models.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Globalization;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// View model for ScalarIpTorqueLimitControl.xaml
    /// Use as val for data context attribute.
    /// </summary>
    public class ScIpTorqueLimitControlVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>Default ctor that will rebind to the active node. Also used for design-time data context binding.</summary>
        public ScIpTorqueLimitControlVM() : this(ClearView.Instance.NetworkTree.ActiveNode, Parameter.ParamVMFactory.Instance)
        {
        }

        /// <summary>
        /// Composite format passed to the factory. F1 rounds to one decimal place, so 12.345
        /// displays as 12.3.
        /// </summary>
        private const string FORMAT_ONE_DECIMAL_PLACE = "{0:F1}";
        private bool m_disposed;

        /// <summary>Normal public ctor. You may pass in a specific node for testing but this should never happen in practice.</summary>
        public ScIpTorqueLimitControlVM(INode node, IParamVMFactory paramVmFactory)
        {
            if (node is null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            (_, MaxTorque) = paramVmFactory.TryCreate(node, ParameterKeys.TorqueLimit, ParamNameFormat.DisplayLong,
                FORMAT_ONE_DECIMAL_PLACE, "Max Torque", "% of Peak Rated Torque", "% of Peak Rated Torque");
            (_, NegTorqueLimit) = paramVmFactory.TryCreate(node, ParameterKeys.CS_NEG_TORQ_LIMIT, ParamNameFormat.DisplayLong,
                FORMAT_ONE_DECIMAL_PLACE, string.Empty, "% of Peak Rated Torque", "% of Peak Rated Torque");
            (_, PosTorqueLimit) = paramVmFactory.TryCreate(node, ParameterKeys.TRQ_LIMIT_Positive, ParamNameFormat.DisplayLong,
                FORMAT_ONE_DECIMAL_PLACE, string.Empty, "% of Peak Rated Torque", "% of Peak Rated Torque");

            // Max torque is subscribed to both handlers because it bounds both effective limits.
            MaxTorque.ValueChanged.AddHandler(EffectivePosLimit_ValueChanged);
            MaxTorque.ValueChanged.AddHandler(EffectiveNegLimit_ValueChanged);
            NegTorqueLimit.ValueChanged.AddHandler(EffectiveNegLimit_ValueChanged);
            PosTorqueLimit.ValueChanged.AddHandler(EffectivePosLimit_ValueChanged);
            // Computed only here. It is false only when both directional limits sit at their
            // maximum values, and later edits don't recompute it or raise a change notification.
            DirectionalLimitsVisible = !(PosTorqueLimit.Value == PosTorqueLimit.MaxValue && NegTorqueLimit.Value == NegTorqueLimit.MaxValue);
        }

        /// <summary>Always NODEID_IP. Originally for advanced and standard.</summary>
        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>() { cliNodeIds.NODEID_IP };

        /// <summary>Get / set for Directional Limits visibility, also collapses empty space below Max Torque when a negative or positive torque is configured.</summary>
        public bool DirectionalLimitsVisible { get; set; }

        /// <summary>Maximum torque parameter.</summary>
        public IParameterVM MaxTorque { get; }

        /// <summary>Negative torque parameter.</summary>
        public IParameterVM NegTorqueLimit { get; }

        /// <summary>Positive torque parameter.</summary>
        public IParameterVM PosTorqueLimit { get; }

        /// <summary>
        /// EffectiveNegTorqueLimit parses both strings in the current culture and returns the
        /// original text of the smaller one. On a tie it returns the negative limit. For a max of
        /// "80.0" and a negative limit of "100.0" the result is "80.0". An unparseable value makes
        /// double.Parse throw a FormatException while the binding reads the property.
        /// </summary>
        private void EffectiveNegLimit_ValueChanged(object sender, EventArgs args) => OnPropertyChanged(nameof(EffectiveNegTorqueLimit));

        /// <summary>Return the effective negative torque limit, which is the lesser of max torque and negative torque.</summary>
        public string EffectiveNegTorqueLimit => double.Parse(MaxTorque.Value, CultureInfo.CurrentCulture) <
                                     double.Parse(NegTorqueLimit.Value, CultureInfo.CurrentCulture)
            ? MaxTorque.Value
            : NegTorqueLimit.Value;

        /// <summary>
        /// Same comparison for the positive side: a max of "100.0" and a positive limit of "60.0"
        /// give "60.0", and a tie returns the positive limit.
        /// </summary>
        private void EffectivePosLimit_ValueChanged(object sender, EventArgs args) => OnPropertyChanged(nameof(EffectivePosTorqueLimit));

        /// <summary>Return the effective positive torque limit, which is the lesser of max torque and positive torque.</summary>
        public string EffectivePosTorqueLimit => double.Parse(MaxTorque.Value, CultureInfo.CurrentCulture) <
                                     double.Parse(PosTorqueLimit.Value, CultureInfo.CurrentCulture)
            ? MaxTorque.Value
            : PosTorqueLimit.Value;

        #region IDisposable Support

        /// <summary>Must have Dispose for blocking of event receiver.</summary>
        /// <param name="disposing">True if disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls do nothing. Handlers are removed before the view
            // models that raise them are disposed, mirroring the four subscriptions made in the
            // constructor.
            if (!m_disposed)
            {
                if (disposing)
                {
                    MaxTorque.ValueChanged.RemoveHandler(EffectivePosLimit_ValueChanged);
                    MaxTorque.ValueChanged.RemoveHandler(EffectiveNegLimit_ValueChanged);
                    PosTorqueLimit.ValueChanged.RemoveHandler(EffectivePosLimit_ValueChanged);
                    NegTorqueLimit.ValueChanged.RemoveHandler(EffectiveNegLimit_ValueChanged);
                    MaxTorque.Dispose();
                    PosTorqueLimit.Dispose();
                    NegTorqueLimit.Dispose();
                }

                m_disposed = true;
            }
        }

        /// <summary>This code added to correctly implement the disposable pattern to gracefully unsubscribe from the events.</summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
