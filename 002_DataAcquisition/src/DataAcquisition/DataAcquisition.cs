using System.Collections.Concurrent;

namespace DataAcquisition
{
    public partial class DataAcquisition : IDataAcquisition
    {
        public virtual void SetMonitorState(ushort channel, IMonitorState pState)
        {
            SetMonitorState(channel, pState, true);
        }


        public virtual void GetDataAcqPoints(BlockingCollection<IDataAcqPoint> pointQueue)
        {
            GetDataAcqPoints(pointQueue, DataAcqPointsAvailable());
        }


        public virtual AcqMode AcquisitionMode
        {
            get
            {
                return m_acqMode;
            }
            set
            {
                m_acqMode = value;
                if (m_acqRunning)
                {
                    this.StartDataAcquisition();
                }
            }
        }

        public DataAcquisition(ushort addr)
        {
            m_addr = addr;
            m_acqMode = AcqMode.SingleChannel;
        }

        private ushort m_addr;

        private bool m_acqRunning;

        private AcqMode m_acqMode;
    }
}
