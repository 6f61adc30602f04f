/*
 * Loads the ParamBrowser markup and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
	public partial class ParamBrowser : UserControl
	{
		#region Constructors and Destructors

		public ParamBrowser()
		{
			this.InitializeComponent();
		}

    #endregion
  }
}
