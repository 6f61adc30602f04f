/*
 * Gives a filtered motor velocity as the average of up to 30 recent MotorVel samples held in a
 * ring buffer. Each Refresh reads the measured and commanded velocities from the parameters passed
 * in and stores the average as this parameter's value. When the average moves away from the
 * commanded velocity, or the command itself changes, by more than VelCommandedRes / 20, the filter
 * drops its history and reports the raw measurement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syraren.Applications.ClearView.Model.Events;
using sFndCLIWrapper;
using static sFndCLIWrapper.ParameterKeys;
using static sFndCLIWrapper.ParamTypes;
using static sFndCLIWrapper.cliUnitTypes;
using static sFndCLIWrapper.ParamGroups;
using static sFndCLIWrapper.cliNodeAccessLevel;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class VelMeasFilt : ParamApplication<double>
    {
        private readonly IParameter<double> m_velMeas;
        private readonly IParameter<double> m_velCmd;
        private readonly IParameter<int> m_activeCmdRes;
        private readonly double[] m_vels = new double[30];
        private readonly object m_valueLock = new object();

        private int m_velIndex;
        private int m_numVels;

        /// <summary>
        /// All three keys must be present in parameters; a missing one leaves its field null, and
        /// the Refresh call below then throws.
        /// </summary>
        public VelMeasFilt(IReadOnlyCollection<IParameterBase> parameters) : base(MotorVelAvg, 8u, cliUnitTypes.Rpm, Req, null, false)
        {
            m_velMeas = (IParameter<double>)parameters.FirstOrDefault(param => param.ParameterKey == MotorVel);
            m_velCmd = (IParameter<double>) parameters.FirstOrDefault(param => param.ParameterKey == MotorVelCmd);
            m_activeCmdRes = (IParameter<int>) parameters.FirstOrDefault(param => param.ParameterKey == VelCommandedRes);
            Refresh();
        }

        private void CalculateVelocityFiltered(object sender, ValueChangedEventArgs<double> args)
        {
            Refresh();
        }

        public override void Refresh()
        {
            lock (m_valueLock)
            {
                m_velMeas.Refresh();
                // The sample goes into slot m_velIndex, and the count stops growing at 30 once the
                // ring is full.
                m_vels[m_velIndex] = m_velMeas.Value;
                if (m_numVels < m_vels.Length)
                {
                    m_numVels++;
                }

                double averageVel = 0;
                for (var i = 0; i < m_numVels; i++)
                {
                    averageVel += m_vels[i] / m_numVels;
                }

                // The command is read before and after its refresh, so a change of command between
                // two calls resets the filter.
                var lastCommanded = m_velCmd.Value;
                m_velCmd.Refresh();
                // Example: with a resolution of 100 the threshold is 5; an average of 1000 against
                // a command of 1010 differs by 10, so the raw measurement is used and the next
                // call starts again at slot 0 with one sample.
                if (Math.Abs(averageVel - m_velCmd.Value) >
                    (m_activeCmdRes.Value / 20.0) ||
                    Math.Abs(lastCommanded - m_velCmd.Value) >
                    (m_activeCmdRes.Value / 20.0))
                {
                    averageVel = m_velMeas.Value;
                    m_velIndex = 0;
                    m_numVels = 0;
                }
                else if (m_velIndex == m_vels.Length - 1)
                {
                    m_velIndex = 0;
                }
                else
                {
                    m_velIndex++;
                }

                Value = averageVel;
            }
        }

        public override ParamTypes ParamType => ParamTypes.Rpm;
    }
}
