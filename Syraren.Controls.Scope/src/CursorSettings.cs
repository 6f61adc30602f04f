/*
 * Bundles a chart cursor's location, orientation and brush into one read-only value.
 */
using System.Windows;
using System.Windows.Media;


namespace Syraren.Controls.Scope
{
    public struct CursorSettings
    {
        /// <summary>
        /// Sets the cursor's location, orientation and brush; the brush defaults to null.
        /// </summary>
        public CursorSettings(double location, Orientation orientation, Brush color = null)
        {
            Location = location;
            Orientation = orientation;
            Color = color;
        }

        public double Location { get; }
        public Orientation Orientation { get; }
        public Brush Color { get; }
    }
}
