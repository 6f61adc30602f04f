/*
 * Three ageing steps for an event: New (0), HalfLife (1) and Decayed (2).
 */
namespace Syraren.Applications.ClearView.ViewModel;

internal enum EventDecay
{
    New,
    HalfLife,
    Decayed
}
