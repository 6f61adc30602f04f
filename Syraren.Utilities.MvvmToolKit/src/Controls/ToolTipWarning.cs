/*
 * A small yellow warning triangle for forms: it marks a field that needs attention, and the
 * ToolTip set on it in markup tells what is wrong. It shows the tooltip at once and keeps it up
 * while the pointer rests on the triangle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Syraren.Utilities.MvvmToolKit.Controls
{
    /// <summary>
    /// A warning triangle whose ToolTip explains the warning.
    /// </summary>
    public class ToolTipWarning : ContentControl
    {
        #region Private Members

        // Triangle outline and exclamation mark in a 16 x 16 box
        private static readonly Geometry TriangleGeometry = Geometry.Parse("M 8,1 L 15,15 L 1,15 Z");
        private static readonly Geometry MarkGeometry = Geometry.Parse("M 7,5 L 9,5 L 8.6,11 L 7.4,11 Z M 7,12 L 9,12 L 9,14 L 7,14 Z");

        #endregion

        #region Constructors and Destructors

        public ToolTipWarning()
        {
            var canvas = new Canvas { Width = 16, Height = 16 };
            canvas.Children.Add(new Path
            {
                Data = TriangleGeometry,
                Fill = Brushes.Gold,
                Stroke = Brushes.DarkGoldenrod,
                StrokeThickness = 1
            });
            canvas.Children.Add(new Path { Data = MarkGeometry, Fill = Brushes.Black });

            Content = canvas;
            Width = 16;
            Height = 16;
            VerticalAlignment = VerticalAlignment.Center;
            ToolTipService.SetInitialShowDelay(this, 0);
            ToolTipService.SetShowDuration(this, int.MaxValue);
        }

        #endregion
    }
}
