/*
 * Shows a configuration report as a list of expanders, one per section, built from the
 * ConfigReportVM data context. The list is rebuilt on load, on a data context change and on the
 * refresh button. Each rebuild first saves every expander's open state into the view model's
 * settings. Then, on a pool task under a lock, it clears the list on the UI thread and regenerates
 * it, with the saved states and the headers that were collapsed together deciding which sections
 * open. Exception history sections get their own layout, both on screen and in the printed flow
 * document, where sections appear as two-column tables; closing the window saves the states once
 * more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.ComponentModel;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Applications.ClearView.ViewModel.Report;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Logging;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for ConfigReportWindow.xaml
    /// </summary>
    public partial class ConfigReportWindow : PersistedLocationWindow
    {
        /// <summary>
        /// Key gestures of the print, refresh and save commands, collected once so the preview key
        /// handler can match a repeated key press against any of them.
        /// </summary>
        readonly List<KeyGesture> m_gestures;
        readonly object m_lock = new();

        public ConfigReportWindow()
        {
            InitializeComponent();
            _ = ConfigReportListView.Focus();

            Loaded += ConfigReportWindow_Loaded;
            Closing += ConfigReportWindow_Closing;

            m_gestures = new List<KeyGesture>();
            m_gestures.AddRange(ApplicationCommands.Print.InputGestures.Cast<KeyGesture>());
            m_gestures.AddRange(NavigationCommands.Refresh.InputGestures.Cast<KeyGesture>());
            m_gestures.Add(ConfigReportVM.SaveGesture);
        }

        private void ConfigReportWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ignore print, refresh, and save while their key is held down and repeating
            e.Handled = e.IsRepeat && m_gestures.Exists(g => g.Matches(this, e));
        }

        private void ConfigReportWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= ConfigReportWindow_Loaded;

            // Subscribed only after loading, so the refresh below covers the initial data context
            // and only later changes trigger another rebuild.
            DataContextChanged += Window_DataContextChanged;
            RefreshAsync();
        }

        private void ConfigReportWindow_Closing(object? sender, CancelEventArgs e)
        {
            // Unsubscribe from whatever events we subscribed to
            DataContextChanged -= Window_DataContextChanged;
            // Runs while the expanders still exist, so the states the user left are stored in the
            // settings before the window goes.
            SaveExpansionStates();
            Closing -= ConfigReportWindow_Closing;
        }

        private void LoadConfigReportUi()
        {
            // Read through the dispatcher so the call works from any thread; inside RefreshAsync
            // it already runs on the UI thread, where Invoke calls the delegate directly.
            var dataContext = Dispatcher.Invoke(() => DataContext);
            if (dataContext is not ConfigReportVM configReportViewModel)
                return;

            CreateConfigReportUi(configReportViewModel);
        }

        private void CreateConfigReportUi(ConfigReportVM cfgReportWindowViewModel)
        {
            var titleNodeLabel = string.Empty;

            // The node suffix appears only when both the label and the state are set; for example,
            // label 3 gives "Configuration Report - Node 3", and otherwise the title is just
            // "Configuration Report".
            if ((cfgReportWindowViewModel.NodeLabel is not null) && (cfgReportWindowViewModel.NodeState is not null))
                titleNodeLabel = " - Node " + cfgReportWindowViewModel.NodeLabel;

            _ = Dispatcher.Invoke(() => Title = "Configuration Report" + titleNodeLabel);

            foreach (var section in cfgReportWindowViewModel.GenerateReportSections())
            {
                // A section with no saved entry opens expanded, and one with a saved entry uses
                // that value; so a title stored as false starts collapsed, while one stored as
                // true or never stored starts expanded.
                var expanded = !cfgReportWindowViewModel.ConfigReportSettings.ExpansionStates.TryGetValue(section.Title, out var isExpanded) || isExpanded;

                // The false result for an ordinary section with no items is not needed here, since
                // such a section simply gets no expander; exception history sections are always
                // added.
                if (section is IExceptionHistorySection exceptionHistorySection)
                    CreateExceptionHistorySectionUI(exceptionHistorySection, expanded);
                else
                    _ = CreateConfigReportSectionUi(section, expanded);
            }
        }

        private bool CreateConfigReportSectionUi(IReportSection section, bool expanded)
        {
            // Skips sections without items so the list holds no empty expanders.
            if (section.ReportItems.Count == 0)
                return false;

            Dispatcher.Invoke(() =>
            {
                var expander = new Expander { Header = section.Title, IsExpanded = expanded };
                var panel = new StackPanel { Orientation = Orientation.Vertical };

                foreach (var element in GenerateStackPanel(section.ReportItems))
                    panel.Children.Add(element);

                expander.Content = panel;
                ConfigReportListView.Items.Add(expander);
            });

            return true;
        }

        /// <summary>
        /// Flattens a tree of report items into rows in depth-first order: each item's own rows
        /// come first, then those of its children one level deeper. For example, a parent with two
        /// children yields the parent, child 1 with its children, then child 2.
        /// </summary>
        private IList<StackPanel> GenerateStackPanel(IList<IReportItem> reportItems, int depth = 0)
        {
            var returnList = new List<StackPanel>();

            foreach (var item in reportItems)
            {
                // Display items get two rows 570 wide, a bold label above a monospaced value, and
                // are not indented by depth.
                if (item is DisplayReportItem)
                {
                    var labelRow = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                    };
                    var labelChildren = labelRow.Children;

                    var reportItemLabel = new TextBox
                    {
                        Text = item.Label,
                        IsTabStop = false,
                        FontWeight = FontWeights.Bold,
                        Width = 570
                    };
                    labelChildren.Add(reportItemLabel);
                    returnList.Add(labelRow);

                    var valueRow = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                    };
                    var valueChildren = valueRow.Children;

                    var reportItemValue = new TextBox
                    {
                        Text = item.Value,
                        FontFamily = new FontFamily("Courier New"),
                        Width = 570
                    };
                    valueChildren.Add(reportItemValue);
                    returnList.Add(valueRow);
                }
                else
                {
                    var listParent = new StackPanel
                    {
                        Orientation = Orientation.Horizontal
                    };

                    var children = listParent.Children;

                    // Indents eight spaces per level, so depth 2 gives 16 leading spaces; advanced
                    // info, if any, goes on a second line of the label box.
                    var reportItemLabel = new TextBox
                    {
                        Text = new string(' ', depth * 8) + (item.AdvancedInfo == null ? item.Label : item.Label + "\n" + item.AdvancedInfo),
                        IsTabStop = false
                    };
                    children.Add(reportItemLabel);

                    var reportItemValue = new TextBox
                    {
                        Text = new string(' ', depth * 8) + item.Value,
                    };
                    listParent.Children.Add(reportItemValue);

                    returnList.Add(listParent);
                }

                // Recurses into child items one level deeper; an item with no children adds
                // nothing here.
                returnList.AddRange(GenerateStackPanel(item.Items, depth + 1));
            }

            return returnList;
        }

        /// <summary>
        /// Builds the section in one fixed order: the note on its own row, then each old error with
        /// its value in grey, then the current report items as label and value rows. Unlike
        /// ordinary sections, it is added even when it has no items.
        /// </summary>
        private void CreateExceptionHistorySectionUI(IExceptionHistorySection section, bool expanded)
        {
            Dispatcher.Invoke(() =>
            {
                var expander = new Expander
                {
                    Header = section.Title,
                    IsExpanded = expanded
                };

                var listParent = new StackPanel { Orientation = Orientation.Vertical };

                var noteStackPanel = new StackPanel { Orientation = Orientation.Horizontal };
                var noteTextBox = new TextBox { Text = section.Note, Width = 570 };
                noteStackPanel.Children.Add(noteTextBox);
                listParent.Children.Add(noteStackPanel);

                foreach (var oldError in section.OldErrors)
                {
                    var stackPanel = new StackPanel { Orientation = Orientation.Horizontal };
                    var children = stackPanel.Children;

                    var textBoxLabel = new TextBox { Text = oldError.Label, IsTabStop = false };
                    children.Add(textBoxLabel);

                    var textBoxValue = new TextBox { Text = oldError.Value, Foreground = Brushes.Gray };
                    children.Add(textBoxValue);

                    listParent.Children.Add(stackPanel);
                }

                foreach (var item in section.ReportItems)
                {
                    var stackPanel = new StackPanel { Orientation = Orientation.Horizontal };
                    var children = stackPanel.Children;

                    var textBoxLabel = new TextBox { Text = item.Label, IsTabStop = false };
                    children.Add(textBoxLabel);

                    var textBoxValue = new TextBox { Text = item.Value };
                    children.Add(textBoxValue);

                    listParent.Children.Add(stackPanel);
                }

                expander.Content = listParent;
                ConfigReportListView.Items.Add(expander);
            });
        }

        private void RefreshAsync()
        {
            // Runs on the calling UI thread before the list is cleared, so the settings read by
            // CreateConfigReportUi hold the states the user left.
            SaveExpansionStates();

            _ = Task.Run(() =>
            {
                // Serialises overlapping refreshes, such as a button click during a data context
                // change, so one rebuild finishes before the next one clears the list.
                lock (m_lock)
                {
                    // The whole rebuild runs on the UI thread because it touches the list and
                    // creates controls; the pool task only waits for it while holding the lock.
                    Dispatcher.Invoke(() =>
                    {
                        var savedCollapsedExpanders = new List<string>();

                        // Get expanders that are collapsed before clearing them
                        foreach (var item in ConfigReportListView.Items)
                        {
                            // Open expanders are skipped here. Items that are not expanders pass
                            // this test, because comparing true with null gives false, and are
                            // then dropped by the header check.
                            if (true == (item as Expander)?.IsExpanded)
                                continue;

                            if ((item as Expander)?.Header is string header)
                                savedCollapsedExpanders.Add(header);
                        }

                        // Shows the wait cursor during the rebuild; the continuation below clears
                        // it whether the task finished or failed.
                        Mouse.OverrideCursor = Cursors.Wait;
                        ConfigReportListView.Items.Clear();

                        LoadConfigReportUi();

                        // Make sure that expanders that were collapsed before clearing them are collapsed
                        foreach (var item in ConfigReportListView.Items)
                        {
                            if (null == item as Expander)
                                continue;

                            // Re-collapses sections by header text, so a section collapsed before
                            // the refresh stays collapsed even if its saved state says otherwise.
                            if (((Expander)item).Header is string header && savedCollapsedExpanders.Contains(header))
                                ((Expander)item).IsExpanded = false;
                        }
                    });
                }
            }).ContinueWith(t => Dispatcher.Invoke(() => Mouse.OverrideCursor = null));
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshAsync();
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshAsync();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Expand all and collapse all act only on the expanders now in the list and do not write
        /// the settings; those states are stored at the next refresh or on close.
        /// </summary>
        private void ExpandAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var e2 in ConfigReportListView.Items)
            {
                if (e2 is Expander expand)
                    expand.IsExpanded = true;
            }
        }

        private void CollapseAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var e2 in ConfigReportListView.Items)
            {
                if (e2 is Expander expand)
                    expand.IsExpanded = false;
            }
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext;
            // Without a ConfigReportVM there is nothing to print, so an error box is shown instead
            // of the print dialog.
            if (dataContext is not ConfigReportVM cfgReportWindowVM)
            {
                var messageBoxParamGroup = new MessageBoxParamGroup(
                    "Internal Error! Cannot print configuration report!", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

                MessageBoxWindowCommand.Show(this, messageBoxParamGroup);
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    var dlg = new PrintDialog();
                    if (dlg.ShowDialog() == true)
                    {
                        // Lays out two columns per page: for example, a printable width of 816
                        // gives columns of 358 with a gap of 20.
                        var printDocument = new FlowDocument
                        {
                            ColumnWidth = ((dlg.PrintableAreaWidth / 2) - 50),
                            ColumnGap = 20,
                            FontFamily = new FontFamily("Arial")
                        };

                        // Sections come from GetCurrentReportSections, not from the
                        // GenerateReportSections call that builds the window. Any section without
                        // items, including an exception history section, is left out of the
                        // printout.
                        foreach (var section in cfgReportWindowVM.GetCurrentReportSections())
                        {
                            if (section.ReportItems.Count == 0)
                                continue;

                            printDocument.Blocks.Add(new Paragraph(new Run(section.Title) { FontWeight = FontWeights.Bold, FontSize = 16 }));
                            if (section is IExceptionHistorySection exceptionHistorySection)
                                printDocument.Blocks.Add(CreateExceptionHistorySectionTable(exceptionHistorySection));
                            else
                                printDocument.Blocks.Add(ReportHelpers.CreateConfigReportSectionTable(section));
                        }

                        ReportHelpers.PrintFromDialog(dlg, printDocument, "Configuration Report", cfgReportWindowVM.NodeLabel);
                    }
                });
            }
        }

        private static Table CreateExceptionHistorySectionTable(IExceptionHistorySection section)
        {
            // Returns an empty table when there are no items, even if the section has a note or
            // old errors.
            if (section.ReportItems.Count == 0)
                return new Table();

            var returnTable = new Table();
            var tableRowGroup = new TableRowGroup();
            returnTable.RowGroups.Add(tableRowGroup);
            var tableRow = new TableRow();

            // The note spans both columns as the first row; the old errors follow in grey, and
            // then the items.
            tableRow.Cells.Add(new TableCell(new Paragraph(new Run(section.Note))) { ColumnSpan = 2, FontSize = 12 });
            tableRowGroup.Rows.Add(tableRow);

            foreach (var oldError in section.OldErrors)
            {
                tableRow = new TableRow();
                tableRow.Cells.Add(new TableCell(new Paragraph(new Run { Text = oldError.Label, FontSize = 12 })));
                tableRow.Cells.Add(new TableCell(new Paragraph(new Run() { Text = oldError.Value, Foreground = Brushes.Gray, FontSize = 12 })));
                tableRowGroup.Rows.Add(tableRow);
            }

            foreach (var item in section.ReportItems)
            {
                tableRow = new TableRow();
                tableRow.Cells.Add(new TableCell(new Paragraph(new Run { Text = item.Label, FontSize = 12 })));
                tableRow.Cells.Add(new TableCell(new Paragraph(new Run { Text = item.Value, FontSize = 12 })));
                tableRowGroup.Rows.Add(tableRow);
            }

            return returnTable;
        }

        /// <summary>
        /// This function saves the expansion state of all sections after a user has refreshed the configuration report data
        /// and expanded or collapsed sections.
        /// </summary>
        private void SaveExpansionStates()
        {     // save expansion states of current expanders
            var configReportVM = DataContext as ConfigReportVM;
            if (configReportVM == null)
                return;

            // Each expander's header text is the key: an existing entry is overwritten and a new
            // one is added, so entries for sections no longer shown stay in the settings.
            foreach ( var item in ConfigReportListView.Items)
            {
                if (item is Expander expander)
                {
                    string? lookup = expander.Header.ToString();
                    if (lookup != null) 
                    {
                        if ( configReportVM.ConfigReportSettings.ExpansionStates.ContainsKey( lookup ) ) 
                        {
                            configReportVM.ConfigReportSettings.ExpansionStates[lookup] = expander.IsExpanded;
                        } 
                        else 
                        {
                            configReportVM.ConfigReportSettings.ExpansionStates.Add( lookup, expander.IsExpanded );
                        }
                    }
                }
            }
        }
    }
}
