/*
 * Plain Window whose constructor only loads its markup.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
	public partial class PreferencesWindow : Window
	{
		#region Constructors and Destructors

		public PreferencesWindow()
		{
			this.InitializeComponent();
		}

    #endregion
  }
}
