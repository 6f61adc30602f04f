using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Applications.ClearView.ViewModel.Report;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
	/// <summary>
	/// Interaction logic for EcReportWindow.xaml
	/// </summary>
	public partial class EcReportWindow : PersistedLocationWindow
	{
		private readonly object m_lock = new object();

		public EcReportWindow()
		{
			InitializeComponent();

			EcReportListView.Focus();

			Loaded += EcReportWindow_Loaded;
			Closing += EcReportForm_Closing;

			m_gestures = new List<KeyGesture>(NavigationCommands.Refresh.InputGestures.Cast<KeyGesture>());
			m_gestures.AddRange(ApplicationCommands.Print.InputGestures.Cast<KeyGesture>());
			m_gestures.Add(EcReportVM.SaveGesture);
		}

		#region Private Members

		private readonly List<KeyGesture> m_gestures;

		#endregion Private Members

		#region Private Methods

		private void EcReportWindow_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = e.IsRepeat && m_gestures.Exists(g => g.Matches(this, e));
		}

		private void EcReportWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Unregister to not subscribe multiple times
			Loaded -= EcReportWindow_Loaded;

			var viewModel = GetDataContext();
			if (viewModel is null) return;

			viewModel.PropertyChanged += RefreshWhenParamsChange;

			// Setup our properties once the node and the view model are setup
			RefreshAsync();
		}

		private void EcReportForm_Closing(object sender, CancelEventArgs e)
		{
			var viewModel = GetDataContext();
			if (viewModel is null) return;

			viewModel.PropertyChanged -= RefreshWhenParamsChange;
		}

		private void RefreshWhenParamsChange(object sender, PropertyChangedEventArgs e)
		{
			if (GetDataContext() is null) return;

			if (e.PropertyName.Equals(nameof(EcReportVM.EtherCatParamsSection)))
			{
				RefreshAsync();
			}
		}

		private void RefreshAsync()
		{
			Task.Run(new Action(LoadEcReport));
		}

		private void LoadEcReport()
		{
			var viewModel = GetDataContext();
			if (viewModel is null) return;

			var ecReportItems = viewModel.EtherCatParamsSection;
			if (ecReportItems.ReportItems.Count > 0)
			{
				Dispatcher.Invoke(() =>
				{
					EcReportListView.Items.Clear();

					// Add the title of the page
					EcReportListView.Items.Add(new TextBlock() { Text = ecReportItems.Title });

					// Generate the Stack Panel view of the tree
					var stackPanel = new StackPanel();
					stackPanel.Orientation = Orientation.Vertical;
					foreach (var item in GenerateStackPanel(ecReportItems.ReportItems))
					{
						stackPanel.Children.Add(item);
					}
					EcReportListView.Items.Add(stackPanel);
				});
			}
		}

		private IList<StackPanel> GenerateStackPanel(IList<IReportItem> reportItems, int depth = 0)
		{
			var stackPanels = new List<StackPanel>();
			foreach (var reportItem in reportItems)
			{
				// Create a base stackpanel
				var parentStackPanel = new StackPanel();
				parentStackPanel.DataContext = reportItem;
				parentStackPanel.Orientation = Orientation.Horizontal;

				// Set Label
				var children = parentStackPanel.Children;
				var label = new TextBox()
				{
					Text = new string('\t', depth) + reportItem.Label,
					IsTabStop = false,
					FontWeight = depth == 0 && reportItem.Items.Count > 0 ? FontWeights.Bold : FontWeights.Normal
				};
				children.Add(label);

				// Set Value
				parentStackPanel.Children.Add(new TextBox() { Text = new string('\t', depth) + reportItem.Value });

				// Add to out enumerable
				stackPanels.Add(parentStackPanel);

				// Recurse through the rest of the report items
				stackPanels.AddRange(GenerateStackPanel(reportItem.Items, depth + 1));
			}
			return stackPanels;
		}

		private EcReportVM GetDataContext()
		{
			// Get the EcReportVM's Data Context (beware of cross-threading limitations)
			object dataContext = null;
			Dispatcher.Invoke(() => dataContext = DataContext);
			if (dataContext is not EcReportVM ecReportVM) return null;  // Bail If the Window is closed
			return ecReportVM;
		}

		#endregion Private Methods

		#region UI Handlers

		private void Refresh_Click(object sender, RoutedEventArgs e)
		{
			var ecReportViewModel = GetDataContext();
			if (ecReportViewModel is null) return;

			// Do the refresh work off of the UI thread so we don't lock-up the UI
			Task.Run(() =>
			{
				// But change the mouse cursor to a "wait" (hour glass) cursor on the UI thread
				Dispatcher.Invoke(() => Mouse.OverrideCursor = Cursors.Wait);

				// Update our EtherCAT Parameter list in our view model
				ecReportViewModel.ReloadEtherCatParams();
			}).ContinueWith((t) =>
			{
				// Change the cursor back to its previous value when done
				Dispatcher.Invoke(() => Mouse.OverrideCursor = null);
			});
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Print_Click(object sender, RoutedEventArgs e)
		{
			var ecParamReportWindowVM = DataContext as EcReportVM;
			if (ecParamReportWindowVM is null)
			{
				var messageBoxParamGroup = new MessageBoxParamGroup(
					"Internal Error! Cannot print EtherCAT parameter report!",
					"Error",
					MessageBoxButton.OK,
					MessageBoxImage.Error,
					MessageBoxResult.OK);

				MessageBoxWindowCommand.Show(this, messageBoxParamGroup);
				return;
			}

			Dispatcher.Invoke(() =>
			{
				// Create a dialog to select a printer
				var dialog = new PrintDialog();
				if (dialog.ShowDialog() == true)
				{
					// Set the print area
					var flowDocument = new FlowDocument
					{
						ColumnWidth = dialog.PrintableAreaWidth,
						FontFamily = new System.Windows.Media.FontFamily("Arial")
					};

					// Add parameters to flow document
					IReportSection section = new ReportSection("EtherCAT Parameters:");
					foreach (var param in ecParamReportWindowVM.EtherCatParamsSection.ReportItems)
					{
						section.ReportItems.Add(param);
					}

					// Add the Table
					flowDocument.Blocks.Add(new Paragraph(new Run(section.Title)
					{
						FontSize = 16,
						FontWeight = FontWeights.Bold
					}));
					flowDocument.Blocks.Add(ReportHelpers.CreateConfigReportSectionTable(section));

					ReportHelpers.PrintFromDialog(dialog, flowDocument, "EtherCAT Parameter Report", ecParamReportWindowVM.NodeLabel);
				}
			});
		}

		private void EcReportListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (e.OriginalSource is FrameworkElement frameworkElement && frameworkElement.DataContext is IEcReportItem reportItem &&
				DataContext is EcReportVM)
			{
				EcParamEditorWindowCommand.Open.Execute(this);
				EcParamEditorWindowCommand.SelectedIndex = reportItem.Index;
				EcParamEditorWindowCommand.SelectedSubIndex = reportItem.SubIndex;
			}
		}

		#endregion UI Handlers
	}

	public static class EcReportWindowCommand
	{
		#region Commands

		public static InputGesture Gesture => WindowManager.Gesture;

		public static string GestureText => WindowManager.GestureText;

		public static ICommand Open => WindowManager.Open;

		public static ICommand OpenModal => WindowManager.OpenModal;

		public static ICommand Close => WindowManager.Close;

		#endregion Commands

		static WindowManager<EcReportWindow> WindowManager { get; } = new WindowManager<EcReportWindow>();
	}
}
