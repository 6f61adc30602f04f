/*
 * Loads markup with two checkboxes into a PersistedLocationWindow and adds no code-behind logic.
 */

namespace Syraren.Applications.ClearView.View
{
	public partial class TuningSetupWindow : PersistedLocationWindow
	{
		#region Constructors and Destructors

		public TuningSetupWindow()
		{
			this.InitializeComponent();
		}

    #endregion
  }
}
