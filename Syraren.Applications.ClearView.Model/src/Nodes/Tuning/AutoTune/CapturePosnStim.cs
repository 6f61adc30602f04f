/*
 * Reports itself as the CapturePosnStim state and tracks only its own progress. TransitionInto
 * marks it InProgress, PerformActions marks it Completed, and Status returns the latest mark. Each
 * of those two calls blocks the calling thread for one second, and TransitionOutOf does nothing.
 */
using System.Threading;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    class CapturePosnStim : IAutoTuneState<Inputs, Outputs>
    {
        StateStatus m_status;

        public AtMajorState AutoTuneState()
        {
            return AtMajorState.CapturePosnStim;
        }

        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            m_status = StateStatus.Completed;
            Thread.Sleep(1000);
        }

        public StateStatus Status()
        {
            return m_status;
        }

        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            m_status = StateStatus.InProgress;
            Thread.Sleep(1000);
        }

        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
        }
    }
}
