/*
 * Thin adapter that exposes a node's motion interface through ISimpleMotion, forwarding each call
 * unchanged to the wrapped cliIMotion with no checks, state or error handling of its own.
 */
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands.SimpleMotions
{
    internal class SimpleMotion : ISimpleMotion
    {
        private readonly cliIMotion m_cliMotion;

        public SimpleMotion(cliIMotion nodeMotion)
        {
            m_cliMotion = nodeMotion;
        }

        /// <inheritdoc/>
        public void AddToPosition(double value)
        {
            m_cliMotion.AddToPosition(value);
        }

        public void SyncPosition()
        {
            m_cliMotion.SyncPosition();
        }

        /// <inheritdoc/>
        public void EStop(EStopTypeEnum eStopType)
        {
            // Same NodeStop method as StopRequest; the enum type of the argument picks which
            // overload runs.
            m_cliMotion.NodeStop(eStopType);
        }

        /// <inheritdoc/>
        public void StopRequest(NodeStopTypeEnum nodeStopType)
        {
            m_cliMotion.NodeStop(nodeStopType);
        }

        /// <inheritdoc/>
        public void VelocityMoveRequest(double velocity)
        {
            m_cliMotion.MoveVelStart(velocity);
        }

        /// <inheritdoc/>
        public void RelativePositionMoveRequest(int distance, bool dwell, bool reciprocate, bool repeat)
        {
            // Passes false in the position where the absolute move passes true, which is what
            // separates the relative move from the absolute one.
            m_cliMotion.MovePosnStart(distance, false, dwell, reciprocate, repeat);
        }

        /// <inheritdoc/>
        public void AbsolutePositionMoveRequest(int position)
        {
            // Uses the three-argument form, so the reciprocate and repeat options that the
            // relative move forwards are not given here.
            m_cliMotion.MovePosnStart(position, true, false);
        }

        /// <inheritdoc/>
        public void SetStimulus(cliStimModes mode, double amplitude, double period)
        {
            m_cliMotion.SetStimulus(mode, amplitude, period);
        }

        public cliStimModes GetStimMode()
        {
            return m_cliMotion.GetStimMode();
        }
    }
}
