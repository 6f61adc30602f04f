/*
 * Pairs a plotted line's SciChart XY data series with the colour used to draw it.
 */
using SciChart.Charting.Model.DataSeries;
using System.Windows.Media;


namespace Syraren.Controls.Scope
{
    public struct LineSettings
    {
        public XyDataSeries<double, double> DataSeries { get; }
        public Color Color { get; }
    }
}
