/*
 * What the save prompt does when the chosen file already exists: Prompt always asks the user to
 * confirm; UseSetting leaves it to the save dialog's own default.
 */
namespace Syraren.Utilities.RecentFiles
{
    public enum OverwriteBehavior
    {
        UseSetting,
        Prompt,
    }
}
