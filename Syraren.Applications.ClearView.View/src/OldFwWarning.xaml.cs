/*
 * Code-behind for a TextBlock warning; it only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
	/// <summary>
	/// Interaction logic for OldFwWarning.xaml
	/// </summary>
	public partial class OldFwWarning : TextBlock
	{
		public OldFwWarning()
		{
			InitializeComponent();
		}
	}
}
