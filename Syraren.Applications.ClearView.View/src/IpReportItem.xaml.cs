/*
 * Shows one IpAsmParamData record. The constructor loads the XAML and then stores the given item
 * in the Item dependency property, which the markup can bind to; the control has no parameterless
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
	/// <summary>
	/// Interaction logic for IpReportItem.xaml
	/// </summary>
	public partial class IpReportItem : UserControl
	{
		public static readonly DependencyProperty ItemProperty = DependencyProperty.Register("Item", typeof(IpAsmParamData), typeof(IpReportItem));

		public IpReportItem(IpAsmParamData item)
		{
			InitializeComponent();
			Item = item;
		}

		public IpAsmParamData Item
		{
			get { return (IpAsmParamData)GetValue(ItemProperty); }
			set { SetValue(ItemProperty, value); }
		}
	}
}
