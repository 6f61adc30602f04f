/*
 * Window derived from PersistedLocationWindow whose constructor only loads its markup; it
 * adds no code of its own.
 */
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
	public partial class PollingStatisticsWindow : PersistedLocationWindow
	{
		#region Constructors and Destructors

		public PollingStatisticsWindow()
		{
			InitializeComponent();
		}

		#endregion
	}
}
