/*
 * The hardware configuration register fields the view models look up by name. Each value is the
 * field's bit in the register.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Fields of the drive's hardware configuration register.
    /// </summary>
    public enum ConfigHardware
    {
        IndexVectorRefinement = 27,
    }
}
