/*
 * The value an I/O hub usage field is reset to: the first of the field's "Not Configured" states.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Reset value of an I/O usage selection.
    /// </summary>
    public enum ResetVariable : uint
    {
        DefaultVariable = 13,
    }
}
