using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DataAcquisition
{
    public class DataAcqPoint : IDataAcqPoint
    {
        public virtual double TimeStamp
        {
            get
            {
                return this.m_timestamp;
            }
        }

        public virtual MoveStates MoveState
        {
            get
            {
                return (MoveStates)this.m_moveState;
            }
        }

        public virtual ExceptionStates Exception
        {
            get
            {
                return (ExceptionStates)this.m_exception;
            }
        }

        public virtual uint Sequence
        {
            get
            {
                return this.m_sequence;
            }
        }

        public virtual bool Valid
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_valid;
            }
        }

        [IndexerName("TraceValue")]
        public virtual float this[int index]
        {
            get
            {
                return this.m_traceValue[index];
            }
        }

        private double m_timestamp;

        private float[] m_traceValue;

        private uint m_moveState;

        private uint m_exception;

        private ushort m_sequence;

        private bool m_valid;
    }
}
