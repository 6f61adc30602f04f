/*
 * Contract for controlling a node's capture: channel monitor settings, start, stop, flush, a count
 * of waiting points, and draining points into a BlockingCollection.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace DataAcquisition
{
    public interface IDataAcquisition
    {
        void GetMonitorState(ushort channel, IMonitorState pState);

        /// <summary>
        /// writeEE is marshalled as a one-byte bool for interop callers.
        /// </summary>
        void SetMonitorState(ushort channel, IMonitorState pState, [MarshalAs(UnmanagedType.U1)] bool writeEE);

        void SetMonitorState(ushort channel, IMonitorState pState);

        void StartDataAcquisition();

        void StopDataAcquisition();

        void FlushDataAcquisition();

        uint DataAcqPointsAvailable();

        void GetDataAcqPoints(BlockingCollection<IDataAcqPoint> pointQueue, uint maxPoints);

        /// <summary>
        /// Without maxPoints, the implementation caps the drain at the count available when the
        /// call is made.
        /// </summary>
        void GetDataAcqPoints(BlockingCollection<IDataAcqPoint> pointQueue);

        AcqMode AcquisitionMode { get; set; }
    }
}
