/*
 * Derives a read-only recommended speed limit from three parameters found by key in the supplied
 * collection: the speed limit, the encoder density and the pole pairs. A change to any of them
 * recomputes the value. The result is stored with ValueInitialize, because WriteAccess is switched
 * off at construction and ValueSetRequest would ignore it.
 */
using System.Collections.Generic;
using System.Linq;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class RecommendedSpeedLimit : ParamApplication<double>
    {
        private const int MlInternalSpeedLimit = 3350;
        private readonly IParameter<double> m_speedLimit;
        private readonly IParameter<int> m_encoderDensity;
        private readonly IParameter<int> m_poles;

        public RecommendedSpeedLimit(IReadOnlyCollection<IParameterBase> parameters)
            : base("MlRecSpeedLimit", 8, cliUnitTypes.UnitVelocity)
        {
            WriteAccess = false;
            // Each lookup yields null when no parameter has that key, and that source is then
            // neither subscribed nor usable.
            m_speedLimit = (IParameter<double>) parameters.FirstOrDefault(x => x.ParameterKey == ParameterKeys.kMlSpeedLimit);
            m_encoderDensity = (IParameter<int>) parameters.FirstOrDefault(x =>
                x.ParameterKey == ParameterKeys.kEn2cpr);
            m_poles = (IParameter<int>) parameters.FirstOrDefault(x => x.ParameterKey == ParameterKeys.kMlPolePairs);

            m_speedLimit?.ValueChanged.AddHandler(UpdateRecommendedSpeedLimitDoubleHandler);
            m_encoderDensity?.ValueChanged.AddHandler(UpdateRecommendedSpeedLimitIntHandler);
            m_poles?.ValueChanged.AddHandler(UpdateRecommendedSpeedLimitIntHandler);

            UpdateRecommendedSpeedLimit();
        }

        private void UpdateRecommendedSpeedLimitIntHandler(object sender, ValueChangedEventArgs<int> e)
        {
            UpdateRecommendedSpeedLimit();
        }

        private void UpdateRecommendedSpeedLimitDoubleHandler(object sender, ValueChangedEventArgs<double> e)
        {
            UpdateRecommendedSpeedLimit();
        }

        private void UpdateRecommendedSpeedLimit()
        {
            // Skips the update, keeping the last value, when any source is missing or the pole
            // count is zero. The speed limit's own value is not part of the formula; it only has
            // to exist, and its changes trigger a recompute. Integer division truncates: a density
            // of 8000 with 3 pole pairs gives 2666, and 2666 times 3350 gives 8931100, which
            // becomes a double on its way into ValueInitialize.
            if (m_speedLimit != null && m_encoderDensity != null && m_poles != null && m_poles.Value != 0)
            {
                int doubleEncoderDensity = m_encoderDensity.Value / m_poles.Value;
                ValueInitialize(MlInternalSpeedLimit * doubleEncoderDensity);
            }
        }

        public override ParameterKeys ParameterKey => ParameterKeys.kReadOnlyRecommendedSpeedLimit;

        public override ParamGroups ParamGroup => ParamGroups.Status;
    }
}
