/*
 * Defines the states used in auto-tuning. Each state reports its AtMajorState and its StateStatus
 * and has three hooks, TransitionInto, PerformActions and TransitionOutOf, that each take shared
 * inputs and the outputs by reference.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    internal enum StateStatus
    {
        Idle,
        InProgress,
        Completed,
        Failed
    };


    public enum AtMajorState
    {
        Idle,
        Error,
        EStop,
        Init,
        TorqueBiasTune,
        KvKpTune,
        KiKnvTune,
        KfaTune,
        ResonanceTune,
        KfvTune,
        KfjTune,
        TorqueTune,
        FindSpecMove,
        CapturePosnStim,
        CaptureProfMove
    }

    /// <summary>
    /// Inputs and Outputs are type parameters named like types; inside this interface they mean the
    /// generic arguments, not any class of the same name.
    /// </summary>
    internal interface IAutoTuneState<Inputs, Outputs>
    {
        AtMajorState AutoTuneState();

        StateStatus Status();

        /// <summary>
        /// The outputs are passed by ref so each hook can replace the caller's outputs value
        /// outright, which also matters when Outputs is a struct.
        /// </summary>
        void TransitionInto(Inputs inputs, ref Outputs outputs);

        void PerformActions(Inputs inputs, ref Outputs outputs);

        void TransitionOutOf(Inputs inputs, ref Outputs outputs);
    }
}
