/*
 * PersistedLocationWindow whose constructor loads markup holding two ToolTipWarning controls; it
 * has no further logic.
 */

namespace Syraren.Applications.ClearView.View
{
	public partial class EtherIOSetupWindow : PersistedLocationWindow
	{
		#region Constructors and Destructors

		public EtherIOSetupWindow()
		{
			this.InitializeComponent();
		}

    #endregion
  }
}
