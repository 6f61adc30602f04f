/*
 * An area of a window that carries a ToolTip (set in markup) and shows it at once, keeping it up
 * while the pointer rests on the area. Disabling or hiding the area withholds the tooltip, which
 * is how a window offers the tooltip only while there is something to tell.
 */
using System.Windows.Controls;

namespace Syraren.Utilities.MvvmToolKit.Controls
{
    /// <summary>
    /// Content whose ToolTip shows without delay, only while the control is enabled and visible.
    /// </summary>
    public class CustomToolTip : ContentControl
    {
        #region Constructors and Destructors

        public CustomToolTip()
        {
            ToolTipService.SetInitialShowDelay(this, 0);
            ToolTipService.SetShowDuration(this, int.MaxValue);
            ToolTipService.SetShowOnDisabled(this, false);
        }

        #endregion
    }
}
