/*
 * Hosts a ParamBrowser under a menu in a PersistedLocationWindow and exposes
 * WindowManager.Instance as a property.
 */
using Syraren.Utilities.MvvmToolKit;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;

namespace Syraren.Applications.ClearView.View
{
	public partial class TechSupportWindow : PersistedLocationWindow
	{
		#region Constructors and Destructors

		public TechSupportWindow()
		{
			this.InitializeComponent();
		}

		#endregion
		
		/// <summary>
		/// Marking held-down repeats of ResetNode.PromptGesture as handled keeps them from reaching
		/// the window's commands, so the first press still gets through.
		/// </summary>
		private void TechSupportWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			e.Handled = ResetNode.PromptGesture.Matches(this, e) && e.IsRepeat;
		}

		public WindowManager WindowManager { get; } = WindowManager.Instance;
	}
}
