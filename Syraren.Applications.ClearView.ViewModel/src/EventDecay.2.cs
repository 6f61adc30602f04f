/*
 * Internal three-stage age of an event: new, half-life, then decayed.
 */
namespace Syraren.Applications.ClearView.ViewModel {
    enum EventDecay {
        New,
        HalfLife,
        Decayed
    }
}
