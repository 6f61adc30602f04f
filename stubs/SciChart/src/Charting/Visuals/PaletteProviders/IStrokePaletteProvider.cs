/*
 * Stand-in for the SciChart chart library: the per-point stroke colour hook a series consults.
 */
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SciChart.Charting.Visuals.PaletteProviders
{
    /// <summary>
    /// Overrides the stroke colour of single points.
    /// </summary>
    public interface IStrokePaletteProvider
    {
        /// <summary>Called before a series is drawn.</summary>
        void OnBeginSeriesDraw(IRenderableSeries rSeries);

        /// <summary>Returns the colour for a point, or null to keep the series colour.</summary>
        Color? OverrideStrokeColor(IRenderableSeries rSeries, int index, IPointMetadata metadata);
    }
}
