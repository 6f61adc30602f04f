/*
 * Code-behind for a TextBlock warning; it only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
	/// <summary>
	/// Interaction logic for HwRevInvalidWarning.xaml
	/// </summary>
	public partial class HwRevInvalidWarning : TextBlock
	{
		public HwRevInvalidWarning()
		{
			InitializeComponent();
		}
	}
}
