/*
 * A plain settable holder for a channel's monitor settings. GetMonitorState fills it from the
 * node, and SetMonitorState sends its values back.
 */
using System.Security.Permissions;

namespace DataAcquisition
{
    public class MonitorState : IMonitorState
    {
        /// <summary>
        /// The source is passed by ref but only read. Its three values are copied, so later changes
        /// to the source do not reach this object.
        /// </summary>
        public MonitorState(ref IMonitorState monState)
        {
            m_gain = monState.Gain;
            m_filterTC = monState.FilterTC;
            m_monitorVariable = monState.MonitorVariable;
        }

        /// <summary>
        /// All three settings start at zero until they are set.
        /// </summary>
        public MonitorState()
        {
        }

        public virtual double Gain
        {
            get
            {
                return m_gain;
            }

            set
            {
                m_gain = value;
            }
        }

        public virtual double FilterTC
        {
            get
            {
                return m_filterTC;
            }

            set
            {
                m_filterTC = value;
            }
        }

        public virtual ushort MonitorVariable
        {
            get
            {
                return m_monitorVariable;
            }

            set
            {
                m_monitorVariable = value;
            }
        }

        private double m_gain;

        private double m_filterTC;

        private ushort m_monitorVariable;
    }
}
