/*
 * Stand-in for the SciChart chart library: the mouse event arguments the chart surface passes to
 * its chart modifiers, with the keyboard modifier held during the event.
 */
using System.Windows;

namespace SciChart.Core.Utility.Mouse
{
    /// <summary>
    /// The keyboard modifier held during a mouse event.
    /// </summary>
    public enum MouseModifier
    {
        /// <summary>No modifier key.</summary>
        None,

        /// <summary>A Shift key.</summary>
        Shift,

        /// <summary>A Ctrl key.</summary>
        Ctrl,

        /// <summary>An Alt key.</summary>
        Alt
    }

    /// <summary>
    /// The mouse button of a mouse event.
    /// </summary>
    public enum MouseButtons
    {
        /// <summary>No button.</summary>
        None,

        /// <summary>The left button.</summary>
        Left,

        /// <summary>The middle button.</summary>
        Middle,

        /// <summary>The right button.</summary>
        Right
    }

    /// <summary>
    /// A mouse event as seen by a chart modifier.
    /// </summary>
    public class ModifierMouseArgs
    {
        /// <summary>Creates the arguments.</summary>
        public ModifierMouseArgs(Point mousePoint, MouseButtons mouseButtons, MouseModifier modifier, int wheelDelta)
        {
            MousePoint = mousePoint;
            MouseButtons = mouseButtons;
            Modifier = modifier;
            MouseWheelDelta = wheelDelta;
        }

        /// <summary>Gets or sets the mouse position relative to the chart surface.</summary>
        public Point MousePoint { get; set; }

        /// <summary>Gets or sets the button of the event.</summary>
        public MouseButtons MouseButtons { get; set; }

        /// <summary>Gets or sets the keyboard modifier held.</summary>
        public MouseModifier Modifier { get; set; }

        /// <summary>Gets or sets the wheel delta (120 per notch).</summary>
        public int MouseWheelDelta { get; set; }

        /// <summary>Gets or sets whether a modifier has handled the event.</summary>
        public bool Handled { get; set; }
    }
}
