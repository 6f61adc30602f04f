using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Applications.ClearView.ViewModel.Report;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for ConfigReportWindow.xaml
    /// </summary>
    public partial class ConfigReportWindow
    {
        private readonly object m_lock = new object();
        private readonly List<KeyGesture> m_gestures;

        public ConfigReportWindow()
        {
            InitializeComponent();

            // Focus the list
            ConfigReportListView.Focus();

            Loaded += ConfigReportWindow_Loaded;
            Closing += ConfigReportWindow_Closing;

            m_gestures = new List<KeyGesture>();
            m_gestures.AddRange(ApplicationCommands.Print.InputGestures.Cast<KeyGesture>());
            m_gestures.AddRange(NavigationCommands.Refresh.InputGestures.Cast<KeyGesture>());
            m_gestures.Add(ConfigReportVM.SaveGesture);
        }

        private void ConfigReportWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Filter out repeating keypresses to disable annoying Print dialog boxes popping up
            // Might be better to not disable it just in case. But currently no situation where we
            // want repeated key events.
            e.Handled = e.IsRepeat && m_gestures.Exists(g =>
            {
                return g.Matches(this, e);
            });
        }

        private void ConfigReportWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Remove Loaded to keep a single reference
            Loaded -= ConfigReportWindow_Loaded;
            DataContextChanged += DataContextRefresh;
            RefreshAsync();            
        }

        private void ConfigReportWindow_Closing(object sender, CancelEventArgs e)
        {            
            SaveExpansionStates();
            Closing -= ConfigReportWindow_Closing;
        }

        // IMPORTANT: Must only call within a dispatched context
        // Refreshing must be done in two steps:
        // Step 1: Dispatch and populate the Config Report UI
        // Step 2: Dispatch and update the expansion states
        private void LoadConfigReportUi()
        {
            object dataContext;

            // Get the data context for the window
            dataContext = Dispatcher.Invoke(() => dataContext = DataContext);
            var cfgReportWindowViewModel = dataContext as ConfigReportVM;
            if (cfgReportWindowViewModel == null)
            {
                return;
            }
            
            CreateConfigReportUi(cfgReportWindowViewModel);
        }

        
        private void CreateConfigReportUi(ConfigReportVM cfgReportWindowViewModel)
        {
            string titleNodeLabel = string.Empty;
            // Append node label if the node is known
            if ((cfgReportWindowViewModel.NodeLabel != null) && (cfgReportWindowViewModel.NodeState != null))
            {
                titleNodeLabel = " - Node " + cfgReportWindowViewModel.NodeLabel;
            }
            Dispatcher.Invoke(() => Title = "Configuration Report" + titleNodeLabel);
            
            var reportSections = cfgReportWindowViewModel.GetReportSections();
            foreach (var item in reportSections)
            {
                // Default to expanded if not found in dictionary
                bool expanded = cfgReportWindowViewModel.ConfigReportSettings.ExpansionStates.ContainsKey(item.Title) ? cfgReportWindowViewModel.ConfigReportSettings.ExpansionStates[item.Title] : true;
                
                // Custom error history ui
                if (item is IExceptionHistorySection)
                {
                    CreateExceptionHistorySectionUI(item as IExceptionHistorySection, expanded);
                    continue;
                }

                // Not all sections will be created
                // Empty sections will not have their ui created
                CreateConfigReportSectionUi(item, expanded);
            }
        }

        // Generates and pushes to the config report a single config report ui section
        // Returns true if this section was created
        // Returns false if this section is empty
        private bool CreateConfigReportSectionUi(IReportSection section, bool expanded)
        {
            if (section.ReportItems.Count == 0)
            {
                return false;
            }

            Dispatcher.Invoke(() =>
            {
                // Populate the configuration report window
                Expander expander = new Expander();
                expander.Header = section.Title;
                expander.IsExpanded = expanded;
                StackPanel topLevelStackPanel = new StackPanel();
                topLevelStackPanel.Orientation = Orientation.Vertical;

                // Populate the report items
                var stackPanels = GenerateStackPanel(section.ReportItems);
                foreach (StackPanel panel in stackPanels)
                {
                    topLevelStackPanel.Children.Add(panel);
                }

                // Add everything to the panel
                expander.Content = topLevelStackPanel;
                ConfigReportListView.Items.Add(expander);
            });

            return true;
        }

        private IList<StackPanel> GenerateStackPanel(IList<IReportItem> reportItems, int depth = 0)
        {
            List<StackPanel> panels = new List<StackPanel>();
            foreach (var subitem in reportItems)
            {
                // Check if it is a display only item
                if (subitem is IDisplayReportItem)
                {
                    StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
                    // Add a label to the stack panel
                    panel.Children.Add(new TextBox() { Text = subitem.Label, IsTabStop = false, FontWeight = System.Windows.FontWeights.Bold, Width = 570 });

                    panels.Add(panel);

                    // Add an item to the stack panel
                    StackPanel item = new StackPanel() { Orientation = Orientation.Horizontal };
                    item.Children.Add(new TextBox() { Text = subitem.Value, FontFamily = new FontFamily("Courier New"), Width = 570 });

                    panels.Add(item);
                }
                else
                {
                    // Display the label and value
                    StackPanel itemPanel = new StackPanel() { Orientation = Orientation.Horizontal };
                    itemPanel.Children.Add(new TextBox() { Text = new string(' ', depth * 8) + (subitem.AdvancedInfo == null ? subitem.Label : subitem.Label + "\n" + subitem.AdvancedInfo), IsTabStop = false });
                    itemPanel.Children.Add(new TextBox() { Text = new string(' ', depth * 8) + subitem.Value});
                    panels.Add(itemPanel);
                }

                // Recursive add items below
                panels.AddRange(GenerateStackPanel(subitem.Items, depth + 1));
            }

            return panels;
        }

        /// <summary>
        /// Create a error history collapsable section to the UI
        /// </summary>
        private void CreateExceptionHistorySectionUI(IExceptionHistorySection section, bool expanded)
        {
            Dispatcher.Invoke(() =>
            {
                // Populate the configuration report window
                Expander expander = new Expander();
                expander.Header = section.Title;
                expander.IsExpanded = expanded;
                StackPanel topLevelStackPanel = new StackPanel() { Orientation = Orientation.Vertical };
                StackPanel middlePanel = new StackPanel() { Orientation = Orientation.Horizontal };

                // Add the advanced information in
                middlePanel.Children.Add(new TextBox() { Text = section.Note, Width = 570 });

                topLevelStackPanel.Children.Add(middlePanel);
                // Add Old errors in
                foreach (var olditem in section.OldErrors)
                {
                    StackPanel panel = new StackPanel();
                    panel.Orientation = Orientation.Horizontal;

                    // Display the label and value
                    panel.Children.Add(new TextBox() { Text = olditem.Label, IsTabStop = false });
                    // Leave the advanced info
                    panel.Children.Add(new TextBox() { Text = olditem.Value, Foreground = Brushes.Gray });

                    topLevelStackPanel.Children.Add(panel);
                }

                // Add current errors in
                foreach (var item in section.ReportItems)
                {
                    StackPanel panel = new StackPanel();
                    panel.Orientation = Orientation.Horizontal;

                    // Display the label and value
                    panel.Children.Add(new TextBox() { Text = item.Label, IsTabStop = false });
                    panel.Children.Add(new TextBox() { Text = item.Value, });
                    
                    topLevelStackPanel.Children.Add(panel);
                }

                // Add everything to the panel
                expander.Content = topLevelStackPanel;
                ConfigReportListView.Items.Add(expander);
            });
        }

        /// <summary>
        /// Refresh the config report async and update the report
        /// </summary>
        private void RefreshAsync()
        {
            // Record expanded states before clearing everything
            SaveExpansionStates();

            Task.Run(() => {
                lock (m_lock)
                {                    
                    // Update the report items
                    Dispatcher.Invoke(() =>
                    {
                        // Keep track of which headers are supposed to be collapsed
                        List<string> collapsed = new List<string>();
                        foreach (Expander expander in ConfigReportListView.Items)
                        {
                            if (expander == null || expander.IsExpanded)
                            {
                                continue;
                            }
                            var header = (expander.Header as string);
                            if (header != null)
                            {
                                collapsed.Add(header);
                            }                        
                        }
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                        // Empty out the report items
                        ConfigReportListView.Items.Clear();
                        // Load up the config report ui
                        LoadConfigReportUi();

                        foreach (Expander expander in ConfigReportListView.Items)
                        {
                            if (expander == null)
                            {
                                continue;
                            }

                            if (collapsed.Contains<object>(expander.Header))
                            {
                                expander.IsExpanded = false;
                            }
                        }
                    });
                }
            }).ContinueWith((t) => Dispatcher.Invoke(() => Mouse.OverrideCursor = null));
        }

        #region Event Handlers
        private void Refresh_Click(object send, RoutedEventArgs e)
        {
            RefreshAsync();            
        }

        private void DataContextRefresh(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshAsync();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DataContextChanged -= DataContextRefresh;
            Close();
        }

        private void ExpandAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in ConfigReportListView.Items)
            {
                Expander expander = (item as Expander);
                if (expander == null)
                    continue;

                expander.IsExpanded = true;
            }
        }

        private void CollapseAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in ConfigReportListView.Items)
            {
                Expander expander = (item as Expander);
                if (expander == null)
                    continue;

                expander.IsExpanded = false;
            }
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            var reportDataContext = DataContext;

            ConfigReportVM cfgReportWindowVM = reportDataContext as ConfigReportVM;
            if (cfgReportWindowVM == null)
            {
                MessageBoxParamGroup errorMsg = new MessageBoxParamGroup("Internal Error! Cannot print configuration report!", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                MessageBoxWindowCommand.Show(this, errorMsg);
                return;
            }

            Dispatcher.Invoke(() =>
            {
                // Open the print dialog
                PrintDialog printDialog = new PrintDialog();
                if (printDialog.ShowDialog() != true)
                {
                    return;
                }

                // Create flow document
                // Readjust column widths after clicking print
                // This makes it so your FlowDocument 
                // will look exactly like the page

                FlowDocument doc = new FlowDocument
                {
                    ColumnWidth = printDialog.PrintableAreaWidth / 2 - 50,
                    ColumnGap = 20,
                    FontFamily = new System.Windows.Media.FontFamily("Arial")
                };

                // Create a paragraph for each report section and its report items
                foreach (var section in cfgReportWindowVM.GetReportSections())
                {
                    // Only print configuration with stuff to print
                    if (section.ReportItems.Count == 0)
                    {
                        continue;
                    }

                    // Title the section
                    doc.Blocks.Add(new Paragraph(new Run(section.Title) { FontSize = 16, FontWeight = FontWeights.Bold}));
                        
                    // Special case, we also need to include exception history
                    // semi hack
                    if (section as IExceptionHistorySection != null)
                    {
                        doc.Blocks.Add(CreateExceptionHistorySectionTable(section as IExceptionHistorySection));
                        continue;
                    }

                    doc.Blocks.Add(ReportHelpers.CreateConfigReportSectionTable(section));
                }

                // Must pass in a valid name or printing stalls out
                ReportHelpers.PrintFromDialog(printDialog, doc, "Configuration Report", cfgReportWindowVM.NodeLabel);
            });
        }

        private Table CreateExceptionHistorySectionTable(IExceptionHistorySection section)
        {
            // No need to generate empty config sections
            if (section.ReportItems.Count == 0)
            {
                return new Table();
            }
            // Create the section table
            Table table = new Table();
            TableRowGroup rowGroup = new TableRowGroup();
            table.RowGroups.Add(rowGroup);

            // Add advanced information first
            TableRow noteRow = new TableRow();
            noteRow.Cells.Add(new TableCell(new Paragraph(new Run(section.Note))) { ColumnSpan = 2, FontSize = 12 });
            rowGroup.Rows.Add(noteRow);

            // Add old errors
            foreach (var item in section.OldErrors)
            {
                TableRow row = new TableRow();
                row.Cells.Add(new TableCell(new Paragraph(new Run() { Text = item.Label, FontSize = 12 })));
                row.Cells.Add(new TableCell(new Paragraph(new Run() { Text = item.Value, Foreground = Brushes.Gray, FontSize = 12 })));

                rowGroup.Rows.Add(row);
            }

            // Add current Errors
            foreach (var item in section.ReportItems)
            {
                TableRow row = new TableRow();
                row.Cells.Add(new TableCell(new Paragraph(new Run() { Text = item.Label, FontSize = 12 })));
                row.Cells.Add(new TableCell(new Paragraph(new Run() { Text = item.Value, FontSize = 12 })));
                rowGroup.Rows.Add(row);
            }

            return table;
        }

        /// <summary>
        /// Save the expansion state of the window so it can be used later
        /// </summary>
        private void SaveExpansionStates()
        {
            var reportDataContext = DataContext as ConfigReportVM;
            if (reportDataContext != null)
            {
                foreach (Expander expander in ConfigReportListView.Items)
                {
                    if (expander == null)
                    {
                        continue;
                    }

                    string key = expander.Header.ToString();

                    if (key != null && reportDataContext.ConfigReportSettings.ExpansionStates.ContainsKey(key))
                    {
                        reportDataContext.ConfigReportSettings.ExpansionStates[key] = expander.IsExpanded;
                    }

                }
            }
        }

        #endregion
    }
}
