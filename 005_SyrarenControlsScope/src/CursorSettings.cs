/*
 * Bundles a chart cursor's location, orientation and brush into one read-only value.
 */
using System.Windows;
using System.Windows.Media;


namespace Syraren.Controls.Scope
{
    public struct CursorSettings
    {
        public double Location { get; }
        public Orientation Orientation { get; }
        public Brush Color { get; }
    }
}
