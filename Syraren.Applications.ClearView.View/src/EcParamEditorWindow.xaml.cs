using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
	/// <summary>
	/// Interaction logic for EcParamEditorWindow.xaml
	/// </summary>
	public partial class EcParamEditorWindow : PersistedLocationWindow
	{
		public EcParamEditorWindow()
		{
			InitializeComponent();

			m_gestures = new List<KeyGesture>(NavigationCommands.Refresh.InputGestures.Cast<KeyGesture>());
		}

		#region Private Members

		private readonly List<KeyGesture> m_gestures;

		#endregion Private Members

		#region Private Methods

		private EcParamEditorVM GetDataContext()
		{
			// Get the EcParamEditorVM's Data Context (beware of cross-threading limitations)
			object dataContext = null;
			Dispatcher.Invoke(() => dataContext = DataContext);
			if (dataContext is not EcParamEditorVM ecParamEditorVM) return null;  // Bail If the Window is closed
			return ecParamEditorVM;
		}

		#endregion Private Methods

		#region UI Handlers

		private void Refresh_Click(object sender, RoutedEventArgs e)
		{
			var ecParamEditorVM = GetDataContext();
			if (ecParamEditorVM is null) return;

			// Do the refresh work off of the UI thread so we don't lock-up the UI
			Task.Run(() =>
			{
				// But change the mouse cursor to a "wait" (hour glass) cursor on the UI thread
				Dispatcher.Invoke(() =>
				{
					Mouse.OverrideCursor = Cursors.Wait;

					// Refresh the currently selected param
					ecParamEditorVM.SelectedParameter?.Refresh();
				});
			}).ContinueWith((t) =>
			{
				// Change the cursor back to its previous value when done
				Dispatcher.Invoke(() => Mouse.OverrideCursor = null);
			});
		}

		/// <summary>
		/// Ignores repeated key events that correspond to the mapping of a command in a CommandBinding
		/// to prevent multiple command action (such as increase value, refresh, etc.) executions.
		/// </summary>
		private void EcParamEditor_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = e.IsRepeat && m_gestures.Exists(g => g.Matches(this, e));
		}

		#endregion UI Handlers
	}

	public static class EcParamEditorWindowCommand
	{
		#region Public Members

		#region Commands

		public static InputGesture Gesture => WindowManager.Gesture;

		public static string GestureText => WindowManager.GestureText;

		public static ICommand Open => WindowManager.Open;

		public static ICommand OpenModal => WindowManager.OpenModal;

		public static ICommand Close => WindowManager.Close;

		public static uint SelectedIndex
		{
			set
			{
				if (EcParamEditorWindowCommand.WindowManager.Window != null)
				{
					var ecParamEditorWindowVM = EcParamEditorWindowCommand.WindowManager.Window.DataContext as EcParamEditorVM;
					if (ecParamEditorWindowVM != null)
					{
						ecParamEditorWindowVM.SelectedIndex = value;
					}
				}
			}
		}

		public static uint SelectedSubIndex
		{
			set
			{
				if (EcParamEditorWindowCommand.WindowManager.Window != null)
				{
					var ecParamEditorWindowVM = EcParamEditorWindowCommand.WindowManager.Window.DataContext as EcParamEditorVM;
					if (ecParamEditorWindowVM != null)
					{
						ecParamEditorWindowVM.SelectedSubIndex = value;
					}
				}
			}
		}

		#endregion Commands

		#endregion Public Members

		static WindowManager<EcParamEditorWindow> WindowManager { get; } = new WindowManager<EcParamEditorWindow>();
	}
}
