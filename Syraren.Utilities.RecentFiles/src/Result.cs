/*
 * The outcome of a file prompt: the user chose a file, or cancelled. Success and Canceled are the
 * same values under the other spellings the callers use.
 */
namespace Syraren.Utilities.RecentFiles
{
    public enum Result
    {
        Ok = 0,
        Success = Ok,
        Cancel = 1,
        Canceled = Cancel,
    }
}
