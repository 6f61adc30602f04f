/*
 * A read-only record of one captured point, built by DataAcquisition.GetDataAcqPoints and read
 * through IDataAcqPoint. The raw move and exception numbers are stored as uint and cast to their
 * enums on each read.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DataAcquisition
{
    public class DataAcqPoint : IDataAcqPoint
    {
        /// <summary>One captured point, as the node reported it.</summary>
        internal DataAcqPoint(double timestamp, float[] traceValue, uint moveState, uint exception, ushort sequence)
        {
            m_timestamp = timestamp;
            // The array is kept as given, not copied; GetDataAcqPoints hands in a fresh
            // two-element array for every point.
            m_traceValue = traceValue;
            m_moveState = moveState;
            m_exception = exception;
            m_sequence = sequence;
            // Every point built here is marked valid, and nothing in this class sets the flag
            // false.
            m_valid = true;
        }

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
                // The cast is unchecked, so a raw value with no MoveStates name comes back as a
                // bare number.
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

        /// <summary>
        /// IndexerName gives the indexer the name TraceValue for .NET languages that call it as a
        /// named property.
        /// </summary>
        [IndexerName("TraceValue")]
        public virtual float this[int index]
        {
            get
            {
                // Points from GetDataAcqPoints hold two values, so index 0 or 1; any other index
                // throws IndexOutOfRangeException.
                return this.m_traceValue[index];
            }
        }

        private double m_timestamp;

        private float[] m_traceValue;

        private uint m_moveState;

        private uint m_exception;

        /// <summary>
        /// The sequence is held as a ushort but exposed as a uint.
        /// </summary>
        private ushort m_sequence;

        private bool m_valid;
    }
}
