/*
 * Register input sources with fixed codes: None 0, InputA 1, InputB 2, External 3.
 */
namespace Syraren.Applications.ClearView.ViewModel;

public enum InputMapRegSrc
{
    None = 0,
    InputA = 1,
    InputB = 2,
    External = 3
}
