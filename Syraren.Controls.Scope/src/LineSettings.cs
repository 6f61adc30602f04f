/*
 * Pairs a plotted line's SciChart XY data series with the colour used to draw it.
 */
using SciChart.Charting.Model.DataSeries;
using System.Windows.Media;


namespace Syraren.Controls.Scope
{
    public struct LineSettings
    {
        /// <summary>
        /// Pairs a data series with its line colour; the colour defaults to default(Color).
        /// </summary>
        public LineSettings(XyDataSeries<double, double> dataSeries, Color color = default)
        {
            DataSeries = dataSeries;
            Color = color;
        }

        public XyDataSeries<double, double> DataSeries { get; }
        public Color Color { get; }
    }
}
