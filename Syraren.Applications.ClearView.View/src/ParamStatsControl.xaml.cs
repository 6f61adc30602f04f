/*
 * Code-behind for a statistics display: it registers a LabelFirst dependency property, loads the
 * XAML, and attaches a Loaded handler that only detaches itself on the first load.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit.Controls;


namespace Syraren.Applications.ClearView.View
{
	/// <summary>
	/// Interaction logic for ParamStatsControl.xaml
	/// </summary>
	public partial class ParamStatsControl
	{
		public static readonly DependencyProperty LabelFirstProperty = DependencyProperty.Register("LabelFirst", typeof(bool), typeof(ParamStatsControl), new UIPropertyMetadata(null));

		public ParamStatsControl()
		{
			InitializeComponent();
			Loaded += ParamStatsControl_Loaded;
		}
		
		private void ParamStatsControl_Loaded(object sender, RoutedEventArgs e)
		{
			Loaded -= ParamStatsControl_Loaded;
		}
	}
}
