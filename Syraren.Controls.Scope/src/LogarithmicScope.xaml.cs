/*
 * Code-behind for a scope view that derives from SimpleScopeBase and adds no behaviour beyond
 * building its XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Common.TextFormatting;
using SciChart.Charting;
using SciChart.Charting.Visuals.Events;

namespace Syraren.Controls.Scope
{
	/// <summary>
	/// Interaction logic for LogarithmicScope.xaml
	/// </summary>
	public partial class LogarithmicScope : Syraren.Controls.Scope.SimpleScopeBase
	{
		public LogarithmicScope()
		{
			// Loads the matching XAML markup into this instance; the markup sets the control's
			// class and base type.
			InitializeComponent();
		}
	}
}
