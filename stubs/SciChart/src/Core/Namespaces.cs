/*
 * Stand-in for the SciChart chart library: namespaces the project imports without using any type
 * from them. Each holds one internal marker so the namespace exists in the assembly.
 */
namespace SciChart.Charting
{
    internal static class NamespaceMarker { }
}

namespace SciChart.Core
{
    internal static class NamespaceMarker { }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    internal static class NamespaceMarker { }
}

namespace SciChart.Charting.Visuals.Events
{
    internal static class NamespaceMarker { }
}

namespace SciChart.Charting.Model.ChartSeries
{
    internal static class NamespaceMarker { }
}

namespace SciChart.Charting.Common.TextFormatting
{
    internal static class NamespaceMarker { }
}

namespace SciChart.Drawing.Rasterizing
{
    internal static class NamespaceMarker { }
}
