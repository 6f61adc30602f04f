/*
 * Loads markup holding five named sample images; the control adds no code-behind logic of its own.
 */
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
	public partial class EventSoundsControl : UserControl
	{
		#region Constructors and Destructors

		public EventSoundsControl()
		{
			this.InitializeComponent();
		}

    #endregion
  }
}
