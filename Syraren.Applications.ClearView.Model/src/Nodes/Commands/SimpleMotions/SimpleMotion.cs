/*
 * Wraps the drive library's motion interface and forwards each request to it unchanged. It holds
 * no state of its own besides that interface.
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

        public void AddToPosition(double value)
        {
            m_cliMotion.AddToPosition(value);
        }

        public void SyncPosition()
        {
            m_cliMotion.SyncPosition();
        }

        public void EStop(EStopType eStopType)
        {
            // The casts convert by underlying value, so EStopType and NodeStopType must keep the
            // same numeric values as the library's stop codes.
            m_cliMotion.NodeStop((cliNodeStopCodes)eStopType);
        }

        public void StopRequest(NodeStopType nodeStopType)
        {
            m_cliMotion.NodeStop((cliNodeStopCodes)nodeStopType);
        }

        public void VelocityMoveRequest(double velocity)
        {
            m_cliMotion.MoveVelStart(velocity);
        }

        public void RelativePositionMoveRequest(int distance, bool dwell, bool reciprocate, bool repeat)
        {
            // The false argument marks the move as relative; the absolute variant passes true and
            // no dwell.
            m_cliMotion.MovePosnStart(distance, false, dwell, reciprocate, repeat);
        }

        public void AbsolutePositionMoveRequest(int position)
        {
            m_cliMotion.MovePosnStart(position, true, false);
        }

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
