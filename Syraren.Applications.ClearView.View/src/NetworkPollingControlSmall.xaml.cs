/*
 * The constructor loads the NetworkPollingControlSmall markup; the control adds no code-behind
 * logic.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{	
	public partial class NetworkPollingControlSmall : UserControl
	{
	    #region Constructors and Destructors

		public NetworkPollingControlSmall()
		{
			this.InitializeComponent();
		}

        #endregion
    }
}
