/*
 * Publishes a smoothed measured velocity. Each Refresh reads the measured velocity, commanded
 * velocity and command-resolution parameters, which the constructor finds by key in the supplied
 * collection. It keeps up to 30 recent measured samples in a ring buffer and passes their mean to
 * ValueInitialize. The buffer is cleared whenever the commanded velocity moves or the mean strays
 * from it, so the filter only smooths while the command holds steady.
 */
using System.Collections.Generic;
using System.Linq;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    class VelMeasFilt : ParamApplication<double>
    {
        private readonly IParameter<double> m_velMeas;
        private readonly IParameter<double> m_velCmd;
        private readonly IParameter<int> m_activeCmdRes;

        /// <summary>
        /// Until the buffer fills, m_velIndex equals m_numVels, so the first m_numVels slots are
        /// exactly the filled ones. Once the buffer is full, m_numVels stays at 30 and the index
        /// wraps from 29 back to 0.
        /// </summary>
        private int m_velIndex;
        private int m_numVels;

        private const int NumValsToWatch = 30;
        private readonly double[] m_vels = new double[NumValsToWatch];
        private readonly object m_valueLock = new object();

        public VelMeasFilt(IEnumerable<INodeParameterBase> parameters)
            : base(ParameterKeys.VelocityMeasFiltered, sizeof(double), cliUnitTypes.NO_UNIT, ParamGroups.Null)
        {
            // FirstOrDefault leaves a field null when its key is absent. A parameter found under
            // the right key but of another type throws InvalidCastException at the cast.
            m_velMeas = (IParameter<double>)parameters.FirstOrDefault(param => param.ParamKey == ParameterKeys.VelocityMeas);
            m_velCmd = (IParameter<double>)parameters.FirstOrDefault(param => param.ParamKey == ParameterKeys.VelocityCmd);
            m_activeCmdRes = (IParameter<int>)parameters.FirstOrDefault(param => param.ParamKey == ParameterKeys.StepResActive);
            Refresh();
        }

        public override void Refresh()
        {
            lock (m_valueLock)
            {
                // If any source parameter is missing, Refresh returns at once and never sets a
                // value.
                if (m_velMeas == null || m_velCmd == null || m_activeCmdRes == null)
                {
                    return;
                }

                m_velMeas.Refresh();
                m_vels[m_velIndex] = m_velMeas.Value; // Store the current Measured Velocity.
                if (m_numVels < NumValsToWatch)
                {
                    m_numVels++; // If we haven't filled the array, increase the number.
                }

                var avg = 0.0;
                // The command is captured before m_velCmd.Refresh, so the test below can tell
                // whether it moved during this cycle.
                var origCmd = m_velCmd.Value;
                for (var i = 0; i < m_numVels; i++)
                {
                    avg += m_vels[i] / m_numVels; // Get average of velocities.
                }

                m_velCmd.Refresh();
                // Either gap above one twentieth of the active command resolution resets the
                // filter. Example: a resolution of 1000 gives a threshold of 50. A mean of 1040
                // against a command of 1000 is kept, while a command that changes from 1000 to
                // 1060 resets the filter.
                if (System.Math.Abs(avg - m_velCmd.Value) > m_activeCmdRes.Value / 20.0 || System.Math.Abs(origCmd - m_velCmd.Value) > m_activeCmdRes.Value / 20.0)
                {
                    // if the commands has changed, or the calculated command velocity is different from the average velocity by more than 5% of the 
                    // commanded velocity resolution, reset the array.
                    avg = m_velMeas.Value;
                    // On reset, the published value is the latest raw sample. The sample just
                    // stored is dropped from the buffer, because the next Refresh overwrites slot
                    // 0.
                    m_velIndex = 0;
                    m_numVels = 0;
                }
                else
                {
                    if (m_velIndex == m_vels.Length - 1)
                        m_velIndex = 0;
                    else
                        m_velIndex++;
                }

                ValueInitialize(avg);
            }
        }

        public override ParamTypes ParamType
        {
            get { return ParamTypes.RealTime; }
        }
    }

}
