/*
 * The constructor loads the PortSelectControl markup; the control has no further code.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
	public partial class PortSelectControl : UserControl
	{
		#region Constructors and Destructors

		public PortSelectControl()
		{
			this.InitializeComponent();
		}

    #endregion
  }
}
