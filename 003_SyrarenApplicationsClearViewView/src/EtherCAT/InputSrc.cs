/*
 * The value a 2-bit input-source field of the EtherCAT input capture register holds when the
 * function is wired to input A or input B.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Source input of a limit, home or interlock function.
    /// </summary>
    public enum InputSrc : uint
    {
        A = 1,
        B = 2,
    }
}
