/*
 * PersistedLocationWindow whose constructor only loads its markup and adds no
 * further logic.
 */

namespace Syraren.Applications.ClearView.View
{
	public partial class CombinedTorqueLimitWindow : PersistedLocationWindow
	{
		#region Constructors and Destructors

		public CombinedTorqueLimitWindow()
		{
			this.InitializeComponent();
		}

    #endregion
  }
}
