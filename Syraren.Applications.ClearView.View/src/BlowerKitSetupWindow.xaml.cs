/*
 * Plain Window whose constructor only loads its markup and nothing else.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
	public partial class BlowerKitSetupWindow : Window
	{
		#region Constructors and Destructors

		public BlowerKitSetupWindow()
		{
			this.InitializeComponent();
		}

    #endregion
  }
}
