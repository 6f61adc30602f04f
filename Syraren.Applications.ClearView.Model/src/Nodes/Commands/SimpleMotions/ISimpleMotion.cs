using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions
{
    /// <summary>
    /// Generic interface for a simple motion command.
    /// </summary>
    internal interface ISimpleMotion
    {
        /// <summary>
        /// Issues an E-Stop request to the drive.
        /// </summary>
        /// <param name="eStopType">Type of E-Stop (abrupt, ramped).</param>
        void EStop(EStopType eStopType);

        /// <summary>
        /// Issues a command to stop motion.
        /// </summary>
        /// <param name="nodeStopCode">Type of stop.</param>
        void StopRequest(NodeStopType nodeStopCode);

        /// <summary>
        /// Issues a velocity move request to the drive.
        /// </summary>
        /// <param name="velocity">Commanded velocity.</param>
        void VelocityMoveRequest(double velocity);

        /// <summary>
        /// Adds value to the position for a node
        /// </summary>
        void AddToPosition(double value);

        /// <summary>
        /// Syncs the position to the driver position for a position plot node.
        /// </summary>
        void SyncPosition();

        /// <summary>
        /// Issues a relative, profiled position move request to the drive.
        /// </summary>
        /// <param name="distance">Distance gap between current and target positions.</param>
        /// <param name="reciprocate">Makes a position move back to it's start postion once it reaches its end position.</param>
        /// <param name="repeat">Repeats a position move continuously where it repeats going the same distance forward to its specified position.</param>
        void RelativePositionMoveRequest(int distance, bool dwell, bool reciprocate = false, bool repeat = false);

        /// <summary>
        /// Issues an absolute, profiled position move request to the drive.
        /// </summary>
        /// <param name="position">Target position.</param>
        void AbsolutePositionMoveRequest(int position);

        /// <summary>
        /// Sets the stimulus mode, amplitude and period on the drive.
        /// </summary>
        /// <param name="mode">Stimulus mode.</param>
        void SetStimulus(cliStimModes mode, double amplitude, double period);

        /// <summary>
        /// Gets the <see langword="enum"/> value for the stimulation mode.
        /// </summary>
        cliStimModes GetStimMode();
    }
}
