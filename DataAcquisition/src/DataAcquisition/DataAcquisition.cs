/*
 * Wraps the sFnd data-acquisition calls for one node, identified by m_addr. It covers per-channel
 * monitor settings, starting, stopping and flushing a capture, and draining captured points into a
 * BlockingCollection. Every native call except the count goes through Check, which turns any
 * non-OK code into an InvalidOperationException. The class remembers the mode and whether it
 * started a capture, so changing AcquisitionMode while running restarts the capture in the new
 * mode.
 */
using System;
using System.Collections.Concurrent;
using sFnd;

namespace DataAcquisition
{
    public partial class DataAcquisition : IDataAcquisition
    {
        public virtual void SetMonitorState(ushort channel, IMonitorState pState)
        {
            // This overload always passes writeEE as true, so the setting is also stored in the
            // node.
            SetMonitorState(channel, pState, true);
        }


        public virtual void GetDataAcqPoints(BlockingCollection<IDataAcqPoint> pointQueue)
        {
            // The cap is the count at the moment of the call, so points that arrive during the
            // drain are still taken up to that number.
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
                // m_acqRunning only reflects Start and Stop calls made through this object, not
                // the node's own state.
                if (m_acqRunning)
                {
                    // If the restart throws, m_acqMode already holds the new mode and m_acqRunning
                    // stays true.
                    this.StartDataAcquisition();
                }
            }
        }

        public virtual unsafe void GetMonitorState(ushort channel, IMonitorState pState)
        {
            ushort variable;
            double gain;
            double filterTc;
            Check(Globals.infcGetMonitorState(m_addr, channel, &variable, &gain, &filterTc));
            pState.MonitorVariable = variable;
            pState.Gain = gain;
            pState.FilterTC = filterTc;
        }

        /// <summary>
        /// Sets what a channel monitors; with writeEE the first channel's setting is also kept in
        /// the node's monitor parameters, so it survives a reset.
        /// </summary>
        public virtual unsafe void SetMonitorState(ushort channel, IMonitorState pState, bool writeEE)
        {
            Check(Globals.infcSetMonitorState(m_addr, channel, pState.MonitorVariable, pState.Gain, pState.FilterTC, writeEE));
        }

        /// <summary>Starts (or restarts) the capture in the present mode.</summary>
        public virtual void StartDataAcquisition()
        {
            Check(Globals.infcStartDataAcq(m_addr, (int)m_acqMode));
            // The flag is set only after Check passes, so a failed start leaves it unchanged; the
            // same holds for the stop below.
            m_acqRunning = true;
        }

        public virtual void StopDataAcquisition()
        {
            Check(Globals.infcStopDataAcq(m_addr));
            m_acqRunning = false;
        }

        /// <summary>Drops the points captured so far.</summary>
        public virtual void FlushDataAcquisition()
        {
            Check(Globals.infcFlushDataAcq(m_addr));
        }

        public virtual uint DataAcqPointsAvailable()
        {
            return Globals.infcDataAcqPointsAvailable(m_addr);
        }

        /// <summary>Moves up to maxPoints captured points, oldest first, into the queue.</summary>
        public virtual unsafe void GetDataAcqPoints(BlockingCollection<IDataAcqPoint> pointQueue, uint maxPoints)
        {
            // One two-float buffer is reused for every read, and each point copies its values out
            // at the Add below.
            float* values = stackalloc float[2];
            // The count is polled before each read. For example, with maxPoints 5 and 3 points
            // waiting, three points are read and the loop stops.
            for (uint i = 0; i < maxPoints && DataAcqPointsAvailable() > 0; i++)
            {
                double timeStamp;
                uint moveState;
                uint exception;
                ushort sequence;
                // If a read fails mid-loop, the points already added stay in the queue.
                Check(Globals.infcGetDataAcqPoint(m_addr, &timeStamp, &moveState, &exception, &sequence, values));
                // Add blocks while a bounded collection is full, and throws once CompleteAdding
                // has been called.
                pointQueue.Add(new DataAcqPoint(timeStamp, new float[] { values[0], values[1] }, moveState, exception, sequence));
            }
        }

        /// <summary>A library error ends the call with its code.</summary>
        private static void Check(_cnErrCode err)
        {
            if (err != _cnErrCode.MN_OK)
            {
                // The message shows the code both by its enum name and as eight hex digits.
                throw new InvalidOperationException($"Data acquisition failed: {err} (0x{(int)err:X8}).");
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
