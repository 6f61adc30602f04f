/*
 * Presents the maximum torque and the positive and negative torque limits of an MX4plus multi-axis
 * node as percentages of peak rated torque. It derives each effective directional limit as the
 * smaller of the maximum torque and that direction's limit. Changes to the parameters raise
 * PropertyChanged for the derived strings.
 */
using System;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class EcTorqueLimitWindowVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// One-decimal format used both for the parameter view models and for the percent strings.
        /// </summary>
        private const String FORMAT_ONE_DECIMAL_PLACE = "{0:F1}";

        public EcTorqueLimitWindowVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance) { }

        public EcTorqueLimitWindowVM(INode node, IParamVMFactory paramViewModelFactory)
        {
            // A null node and a node on any other platform are both rejected with
            // ArgumentNullException.
            if (node == null || node.HardwarePlatform != sFndCLIWrapper.cliMNOptionReg._hwPlatforms.platformMX4plusMuliAxis)
                throw new ArgumentNullException(nameof(node));

            (_, MaxTorque)     = paramViewModelFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.ecatPeakOutputRatedPercentConfig, ParamNameFormatEnum.Long,
                                                              FORMAT_ONE_DECIMAL_PLACE, "Max Torque", "% of Peak Rated Torque", "% of Peak Rated Torque");
            (_, PosTorqueLimit) = paramViewModelFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.positivePeakOutputRatedPercentConfig, ParamNameFormatEnum.Long,
                                                                  FORMAT_ONE_DECIMAL_PLACE, "Positive Torque Limit", "% of Peak Rated Torque", "% of Peak Rated Torque");
            (_, NegTorqueLimit) = paramViewModelFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.negativePeakOutputRatedPercentConfig, ParamNameFormatEnum.Long, 
                                                                  FORMAT_ONE_DECIMAL_PLACE, "Negative Torque Limit", "% of Peak Rated Torque", "% of Peak Rated Torque");

            // The maximum torque feeds both effective limits, so it is wired to both handlers,
            // while each directional limit feeds only its own.
            MaxTorque.ValueChanged.AddHandler(EffectivePosLimit_ValueChanged);
            MaxTorque.ValueChanged.AddHandler(EffectiveNegLimit_ValueChanged);
            PosTorqueLimit.ValueChanged.AddHandler(EffectivePosLimit_ValueChanged);
            NegTorqueLimit.ValueChanged.AddHandler(EffectiveNegLimit_ValueChanged);

            // Computed once here: the directional limits are shown when either of them differs
            // from its MaxValue. The plain setter raises no change notification.
            DirectionalLimitsVisible = PosTorqueLimit.Value != PosTorqueLimit.MaxValue || NegTorqueLimit.Value != NegTorqueLimit.MaxValue;
        }

        public Boolean   DirectionalLimitsVisible { get; set; }
        public IParameterVM MaxTorque     { get; }
        public IParameterVM PosTorqueLimit { get; }
        public IParameterVM NegTorqueLimit { get; }

        private void EffectivePosLimit_ValueChanged(Object sender, EventArgs args) { OnPropertyChanged(nameof(EffectivePosTorqueLimit)); OnPropertyChanged(nameof(PercentPosTorqueLimit)); }
        /// <summary>
        /// Parses both texts with Double.Parse and returns the smaller value's original text; a tie
        /// returns PosTorqueLimit. For example, MaxTorque "80.0" with PosTorqueLimit "100.0" gives
        /// "80.0".
        /// </summary>
        public String EffectivePosTorqueLimit => Double.Parse(MaxTorque.Value) < Double.Parse(PosTorqueLimit.Value) ? MaxTorque.Value : PosTorqueLimit.Value;
        /// <summary>
        /// Appends a percent sign to the effective limit, so "80.0" becomes "80.0%".
        /// </summary>
        public String PercentPosTorqueLimit => String.Format(FORMAT_ONE_DECIMAL_PLACE, EffectivePosTorqueLimit) + "%";

        private void EffectiveNegLimit_ValueChanged(Object sender, EventArgs args) { OnPropertyChanged(nameof(EffectiveNegTorqueLimit)); OnPropertyChanged(nameof(PercentNegTorqueLimit)); }
        public String EffectiveNegTorqueLimit => Double.Parse(MaxTorque.Value) < Double.Parse(NegTorqueLimit.Value) ? MaxTorque.Value : NegTorqueLimit.Value;
        /// <summary>
        /// Prefixes a minus sign to show the negative direction, so "80.0" becomes "-80.0%".
        /// </summary>
        public String PercentNegTorqueLimit => "-" + String.Format(FORMAT_ONE_DECIMAL_PLACE, EffectiveNegTorqueLimit) + "%";

        protected override void Dispose(Boolean disposing)
        {
            if (IsDisposed) return;

            base.Dispose(disposing);

            // Handlers are removed before the parameter view models are disposed.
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
        }
    }
}
