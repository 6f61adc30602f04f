/*
 * The constructor loads the NetworkPollingControl markup; the control has no code-behind
 * logic.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
	public partial class NetworkPollingControl : UserControl
	{
		#region Constructors and Destructors

		public NetworkPollingControl()
		{
			this.InitializeComponent();
		}

    #endregion
  }
}
