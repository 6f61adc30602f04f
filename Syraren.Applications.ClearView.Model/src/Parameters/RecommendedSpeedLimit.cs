/*
 * Computes a read-only recommended speed limit from two other drive parameters. It looks up the
 * speed-limit, encoder-density and pole-count parameters and recalculates whenever any of them
 * changes. The result is ML_INTERNAL_SPEED_LIMIT times the integer quotient of encoder density by
 * pole count. The value is stored through ValueInitialize because write access is turned off,
 * which would make ValueSetRequest drop every request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    /// <summary>
    /// Read-only recommended speed limit, derived from the encoder density and the motor pole count
    /// </summary>
    internal class RecommendedSpeedLimit : ParamApplication<double>
    {
        private const int ML_INTERNAL_SPEED_LIMIT = 3350;
        private readonly IParameter<double> m_speedLimit;
        private readonly IParameter<int> m_encoderDensity;
        private readonly IParameter<int> m_poles;

        public RecommendedSpeedLimit(IEnumerable<INodeParameterBase> parameters)
            : base("MlRecSpeedLimit", 8, cliUnitTypes.VEL_RPM, true)
        {
            // The base constructor was given true, so this change raises WriteAccessChanged once.
            WriteAccess = false;

            m_speedLimit = (IParameter<double>)parameters.FirstOrDefault(x => x.ParamKey == ParameterKeys.SpeedLimit);
            m_encoderDensity = (IParameter<int>)parameters.FirstOrDefault(x => x.ParamKey == ParameterKeys.EncoderDensity);
            m_poles = (IParameter<int>)parameters.FirstOrDefault(x => x.ParamKey == ParameterKeys.Poles);

            m_speedLimit?.ValueChanged.AddHandler(SpeedLimit_ValueChanged);
            m_encoderDensity?.ValueChanged.AddHandler(RecommendedSpeedLimitCalc_ValueChanged);
            m_poles?.ValueChanged.AddHandler(RecommendedSpeedLimitCalc_ValueChanged);

            // Computes an initial value; if a source is missing, the value stays at 0.
            UpdateRecommendedSpeedLimit();
        }

        private void RecommendedSpeedLimitCalc_ValueChanged(object sender, EventArgs e)
        {
            UpdateRecommendedSpeedLimit();
        }
        private void SpeedLimit_ValueChanged(object sender, EventArgs e)
        {
            UpdateRecommendedSpeedLimit();
        }

        private void UpdateRecommendedSpeedLimit()
        {
            // All three parameters must be present and the pole count nonzero; otherwise the
            // previous value is kept.
            if (m_speedLimit != null && m_encoderDensity != null && m_poles != null && m_poles.Value != 0)
            {
                // Integer division drops the remainder. Example: density 4000 and 8 poles give
                // 500, so the result is 3350 × 500 = 1,675,000; with 6 poles, 4000 / 6 gives 666.
                int value = m_encoderDensity.Value / m_poles.Value;

                ValueInitialize(ML_INTERNAL_SPEED_LIMIT * value);
            }
        }

        public override ParameterKeys ParamKey => ParameterKeys.MlRecSpeedLimit;

        public override ParamGroups ParamGroup => ParamGroups.MotorInfo;
    }
}
