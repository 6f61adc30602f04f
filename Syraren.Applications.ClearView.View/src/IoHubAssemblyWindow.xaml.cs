/*
 * Builds the hub's two data lists from the view model, one for the T2O list and one for the O2T
 * list. A header entry opens a group, the entries after it are collected into an expander, and
 * entries with bit fields get a nested expander of per-bit rows. Entries are filtered by the hub's
 * RestrictedIO and MotorsAvail fields, which are re-read whenever the data context changes. Open
 * states are kept in the view model's ExpansionStates, keyed by header text plus a T2O or O2T
 * suffix. They are saved before every rebuild and on closing, and read back as expanders are
 * created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.Logging;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IoHubAssemblyWindow.xaml
    /// </summary>
    public partial class IoHubAssemblyWindow : PersistedLocationWindow
    {
        /// <summary>
        /// Gate for RefreshAsync, taken with a non-blocking TryEnter; when it cannot be taken, that
        /// refresh is dropped rather than queued.
        /// </summary>
        private readonly object m_lock = new object();
        /// <summary>
        /// Both fields stay null until GetRestrictionParams finds a node, and a null field makes
        /// its filter in AddAssemblyEntriesToList drop every entry lacking the matching flag.
        /// </summary>
        private IParamField m_restrictedIO = null;
        private IParamField m_motorsAvail = null;
        public IoHubAssemblyWindow()
        {
            InitializeComponent();

            // If DataContext is not yet set, this call and LoadIpAssemblies do nothing, and the
            // lists are first filled when DataContextChanged fires.
            GetRestrictionParams();

            Closing += IoHubAssemblyWindow_Closing;
            DataContextChanged += IoHubAssemblyWindow_DataContextChanged;

            LoadIpAssemblies();
        }

        /// <summary>
        /// Reads both restriction fields from the node's OptionRegister parameter; when there is
        /// no view model or node, the fields keep what they held before.
        /// </summary>
        public void GetRestrictionParams()
        {
            var dataContext = GetDataContext();
            var ipHub = dataContext?.GetNode();
            if (ipHub != null)
            {
                ipHub.TryGetField(ParameterKeys.OptionRegister, "RestrictedIO", out m_restrictedIO);
                ipHub.TryGetField(ParameterKeys.OptionRegister, "MotorsAvail", out m_motorsAvail);
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshAsync();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        private void ExpandAll_Click(object sender, RoutedEventArgs e)
        {
            // Walks two levels: each top-level expander and the expanders directly in its
            // StackPanel. Every top-level expander built here has a StackPanel as Content; for
            // per-entry expanders it holds only field rows, so the inner loop finds nothing.
            foreach (var item in O2TListView.Items)
            {
                if (item is Expander exp)
                {
                    exp.IsExpanded = true;
                    foreach (var child in (exp.Content as StackPanel).Children)
                    {
                        if (child is Expander subExp)
                        {
                            subExp.IsExpanded = true;
                        }
                    }
                }
            }
            foreach (var item in T2OListView.Items)
            {
                if (item is Expander exp)
                {
                    exp.IsExpanded = true;
                    foreach (var child in (exp.Content as StackPanel).Children)
                    {
                        if (child is Expander subExp)
                        {
                            subExp.IsExpanded = true;
                        }
                    }
                }
            }
        }

        private void CollapseAll_Click(object sender, RoutedEventArgs e)
        {
            // Same two-level walk as ExpandAll_Click, closing instead of opening.
            foreach (var item in O2TListView.Items)
            {
                if (item is Expander exp)
                {
                    exp.IsExpanded = false;
                    foreach (var child in (exp.Content as StackPanel).Children)
                    {
                        if (child is Expander subExp)
                        {
                            subExp.IsExpanded = false;
                        }
                    }
                }
            }
            foreach (var item in T2OListView.Items)
            {
                if (item is Expander exp)
                {
                    exp.IsExpanded = false;
                    foreach (var child in (exp.Content as StackPanel).Children)
                    {
                        if (child is Expander subExp)
                        {
                            subExp.IsExpanded = false;
                        }
                    }
                }
            }
        }
        
        private void IoHubAssemblyWindow_Closing(object sender, CancelEventArgs e)
        {
            // DataContextChanged is unhooked first so no refresh starts while closing, then the
            // open states are stored while the expanders still exist.
            DataContextChanged -= IoHubAssemblyWindow_DataContextChanged;
            this.SaveExpansionStates();
            Closing -= IoHubAssemblyWindow_Closing;
        }

        /// <summary>
        /// Loads the assemblies defined in <see cref="DeviceInfo.AssemblyDefinitionObject"/>
        /// </summary>
        private void LoadIpAssemblies()
        {
            var dataContext = GetDataContext();
            if (dataContext == null)
            {
                return;
            }

            // One call supplies both direction lists; T2O entries go to T2OListView and O2T
            // entries to O2TListView.
            var assemblyLists = dataContext.MakeDisplayItems();

            var t2OList = assemblyLists.Item1;
            var o2TList = assemblyLists.Item2;

            AddAssemblyEntriesToList(ref t2OList, true);
            AddAssemblyEntriesToList(ref o2TList, false);
        }

        /// <summary>
        /// Turns a flat entry list into controls. inputSize counts how many following entries still
        /// belong to the open group: while it is positive, entries go into the group's StackPanel,
        /// otherwise each entry goes straight into the list view. The ref parameter is only read.
        /// </summary>
        private void AddAssemblyEntriesToList(ref List<AssemblyEntry> list, bool addToT2O)
        {
            var vm = GetDataContext();
            ListView listView = addToT2O ? T2OListView : O2TListView;
            if (vm == null || listView == null)
            {
                return;
            }

            // Starting at 0 means entries before the first group header are added straight to the
            // list view.
            int inputSize = 0;
            string headerText = "";
            StackPanel assembly = new StackPanel();
            foreach (var entry in list)
            {
                // An entry is dropped when hidden, when it lacks IsIn2 and MotorsAvail is not 3,
                // or when it lacks IsInR and RestrictedIO is not 0; a field that was not found
                // compares as not equal, so it drops those entries too. A dropped entry still
                // takes one place of the open group's size, and may be the one that completes it.
                bool omitted = entry.Hidden ||
                    (!entry.IsIn2 && m_motorsAvail?.Value != 3) ||
                    (!entry.IsInR && m_restrictedIO?.Value != 0);
                if (omitted && inputSize <= 0)
                {
                    // Item is omitted via configuration
                    --inputSize;
                    continue;
                }

                // A label with the five-character prefix x6La: in any case opens a group: Size is
                // how many following entries belong to it and the rest of the label becomes the
                // header. For example a header of Size 3 followed by three shown entries gives one
                // expander holding three rows.
                if (!omitted && entry.Label.StartsWith("x6La:", StringComparison.InvariantCultureIgnoreCase))
                {
                    // We have a new assembly
                    inputSize = entry.Size;
                    headerText = entry.Label.Substring(5);
                    assembly = new StackPanel();
                    assembly.Orientation = System.Windows.Controls.Orientation.Vertical;
                    continue;
                }

                if (inputSize > 0)
                {
                    if (!omitted && entry.Fields == null)
                    {
                        assembly.Children.Add(new IpHubReportItem(entry, true));
                    }
                    if (!omitted && entry.Fields != null)
                    {
                        StackPanel statusPanel = new StackPanel();
                        statusPanel.Orientation = System.Windows.Controls.Orientation.Vertical;
                        foreach (var field in entry.Fields)
                        {
                            // Bit position across 32-bit words; Offset 4 in WordIndex 0 gives bit
                            // 4, shown as "Bit 4" and tested with mask 16.
                            int bitIdx = field.Section.Offset + field.WordIndex * 32;
                            // Fields with a Mask above 1 are skipped, so only single-bit fields
                            // get a row.
                            if (field.Section.Mask > 1)
                            {
                                continue;
                            }
                            bool boolVal = ((long)entry.FieldVal & (1L << bitIdx)) != 0;
                            // Unlike the top-level branch, rows here are shown only when the
                            // field's Visibility accepts the bit's current value, 1 or 0.
                            if (field.Visibility(boolVal ? 1u : 0u))
                            {
                                var fieldEntry = new AssemblyFieldEntry($"Bit {bitIdx}: {field.Name}", boolVal);

                                statusPanel.Children.Add(new IpHubReportFieldItem(fieldEntry));
                            }
                        }
                        Expander statusExp = new Expander();
                        string headerBitText = entry.Label;
                        statusExp.Padding = new Thickness(0, 0, 0, 1);
                        // The left margin of 20 indents this expander under its group, which is
                        // why its header is 339 wide against 359 at top level.
                        statusExp.Margin = new Thickness(20, 0, 0, -1);
                        statusExp.Content = statusPanel;
                        statusExp.BorderThickness = new Thickness(0, 0.5, 0, 0);
                        statusExp.BorderBrush = Brushes.Gray;
                        statusExp.Header = new IpHubReportItem(entry, false, true) { Width = 339 };
                        if (addToT2O)
                        {
                            headerBitText += "T2O";
                        }
                        else
                        {
                            headerBitText += "O2T";
                        }
                        // The key is entry.Label plus the direction suffix, so the same label in
                        // T2O and O2T keeps separate states; with nothing stored the expander
                        // starts open.
                        statusExp.IsExpanded = vm.AssemblyReportSettings.ExpansionStates.ContainsKey(headerBitText) ? vm.AssemblyReportSettings.ExpansionStates[headerBitText] : true;
                        assembly.Children.Add(statusExp);
                    }
                    // Counts this entry against the group; reaching zero means the group is
                    // complete, and it is added when it holds a shown entry.
                    --inputSize;
                    if (inputSize == 0 && assembly.Children.Count > 0)
                    {
                        // Completed input assembly, add to list
                        Expander exp = new Expander();
                        exp.Padding = new Thickness(5, 3, 0, 3);
                        exp.Content = assembly;
                        exp.BorderThickness = new Thickness(0, 0.5, 0, 0);
                        exp.BorderBrush = Brushes.Gray;
                        // The header is set before the suffix is appended, so the shown text has
                        // no suffix while the state key does; SaveExpansionStates rebuilds the
                        // same key from this Header string.
                        exp.Header = headerText;
                        if (addToT2O)
                        {
                            headerText += "T2O";
                        }
                        else
                        {
                            headerText += "O2T";
                        }
                        exp.IsExpanded = vm.AssemblyReportSettings.ExpansionStates.ContainsKey(headerText) ? vm.AssemblyReportSettings.ExpansionStates[headerText] : true;
                        listView.Items.Add(exp);
                    }
                }
                else
                {
                    // Dispatcher.Invoke runs this at once when already on the UI thread, as it is
                    // when called from the constructor or from RefreshAsync.
                    Dispatcher.Invoke(() =>
                    {
                        if (entry.Fields == null)
                        {
                            listView.Items.Add(new IpHubReportItem(entry));
                        }
                        else
                        {
                            StackPanel statusPanel = new StackPanel();
                            statusPanel.Orientation = System.Windows.Controls.Orientation.Vertical;
                            // At top level every single-bit field is listed, with no Visibility
                            // filter.
                            foreach (var field in entry.Fields)
                            {
                                int bitIdx = field.Section.Offset + field.WordIndex * 32;
                                if (field.Section.Mask > 1)
                                {
                                    continue;
                                }
                                bool boolVal = ((long)entry.FieldVal & (1L << bitIdx)) != 0;
                                var fieldEntry = new AssemblyFieldEntry($"Bit {bitIdx}: {field.Name}", boolVal);

                                statusPanel.Children.Add(new IpHubReportFieldItem(fieldEntry));
                            }
                            Expander statusExp = new Expander();
                            string headerBitText = entry.Label;
                            statusExp.Margin = new Thickness(0, 0, 0, -1);
                            statusExp.Padding = new Thickness(5, 1, 0, 1);
                            statusExp.Content = statusPanel;
                            statusExp.BorderThickness = new Thickness(0, 0.5, 0, 0);
                            statusExp.BorderBrush = Brushes.Gray;
                            statusExp.Header = new IpHubReportItem(entry, false, true) { Width = 359 };
                            if (addToT2O)
                            {
                                headerBitText += "T2O";
                            }
                            else
                            {
                                headerBitText += "O2T";
                            }
                            statusExp.IsExpanded = vm.AssemblyReportSettings.ExpansionStates.ContainsKey(headerBitText) ? vm.AssemblyReportSettings.ExpansionStates[headerBitText] : true;
                            listView.Items.Add(statusExp);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Accesses the dataContext from the main thread and casts it to <see cref="IpHubAssemblyVM"/>
        /// </summary>
        private IpHubAssemblyVM GetDataContext()
        {
            // DataContext is a dependency property and may only be read on the window's dispatcher
            // thread; a context of any other type, or none, gives null.
            object dataContext = null;

            Dispatcher.Invoke(() => dataContext = DataContext);

            return dataContext as IpHubAssemblyVM;
        }
        private void IoHubAssemblyWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The restriction fields come from the new view model's node, so they are re-read
            // before the lists are rebuilt.
            GetRestrictionParams();
            RefreshAsync();
        }

        /// <summary>
        /// Writes every top-level expander, and every expander directly inside it, into
        /// ExpansionStates under the header's ToString plus the list's suffix, adding new keys and
        /// overwriting existing ones. For group expanders the Header is the plain group name, so
        /// the key matches the one read back in AddAssemblyEntriesToList.
        /// </summary>
        private void SaveExpansionStates()
        {
            if (DataContext is IpHubAssemblyVM vm)
            {
                foreach (Expander exp in O2TListView.Items.OfType<Expander>())
                {
                    if (exp != null)
                    {
                        var headerBitText = (exp.Header).ToString() + "O2T";
                        if (vm.AssemblyReportSettings.ExpansionStates.ContainsKey(headerBitText))
                        {
                            vm.AssemblyReportSettings.ExpansionStates[headerBitText] = exp.IsExpanded;
                        }
                        else
                        {
                            vm.AssemblyReportSettings.ExpansionStates.Add(headerBitText, exp.IsExpanded);
                        }
                        // Relies on each top-level expander's Content being a StackPanel, which
                        // holds for both kinds built in AddAssemblyEntriesToList.
                        foreach (Expander inExp in (exp.Content as StackPanel).Children.OfType<Expander>())
                        {
                            if (inExp != null)
                            {
                                var inHeaderBitText = (inExp.Header).ToString() + "O2T";
                                if (vm.AssemblyReportSettings.ExpansionStates.ContainsKey(inHeaderBitText))
                                {
                                    vm.AssemblyReportSettings.ExpansionStates[inHeaderBitText] = inExp.IsExpanded;
                                }
                                else
                                {
                                    vm.AssemblyReportSettings.ExpansionStates.Add(inHeaderBitText, inExp.IsExpanded);
                                }
                            }
                        }
                    }
                }
                foreach (Expander exp in T2OListView.Items.OfType<Expander>())
                {
                    if (exp != null)
                    {
                        var headerBitText = (exp.Header).ToString() + "T2O";
                        if (vm.AssemblyReportSettings.ExpansionStates.ContainsKey(headerBitText))
                        {
                            vm.AssemblyReportSettings.ExpansionStates[headerBitText] = exp.IsExpanded;
                        }
                        else
                        {
                            vm.AssemblyReportSettings.ExpansionStates.Add(headerBitText, exp.IsExpanded);
                        }
                        foreach (Expander inExp in (exp.Content as StackPanel).Children.OfType<Expander>())
                        {
                            if (inExp != null)
                            {
                                var inHeaderBitText = (inExp.Header).ToString() + "T2O";
                                if (vm.AssemblyReportSettings.ExpansionStates.ContainsKey(inHeaderBitText))
                                {
                                    vm.AssemblyReportSettings.ExpansionStates[inHeaderBitText] = inExp.IsExpanded;
                                }
                                else
                                {
                                    vm.AssemblyReportSettings.ExpansionStates.Add(inHeaderBitText, inExp.IsExpanded);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void RefreshAsync()
        {
            if (!Monitor.TryEnter(m_lock))
            {
                return;
            }

            // States are saved before the lists are cleared, so the rebuilt expanders open and
            // close as they were.
            this.SaveExpansionStates();

            Mouse.OverrideCursor = Cursors.Wait;
            // The task only hops back to the UI thread, since clearing and reloading touch
            // controls. An exception thrown inside Invoke comes back out of it, is logged, and the
            // wait cursor is still reset afterwards.
            Task.Run(() =>
            {
                try
                {
                    Dispatcher.Invoke(() =>
                    {
                        T2OListView.Items.Clear();
                        O2TListView.Items.Clear();
                        LoadIpAssemblies();
                    });
                }
                catch (Exception ex)
                {
                    TekLogger.LogError("Error: Assemblies from the hub were not parsed: " + ex.Message + "; " + ex.InnerException?.Message);
                }

                Dispatcher.Invoke(() => { Mouse.OverrideCursor = null; });
            });
        }
    }
}
