/*
 * Fills a list view with display items that its IpAssemblyVM data context builds from a fixed
 * table of output parameters. When the window loads, it subscribes to the view model's
 * PropertyChanged and starts a refresh, and every later property change starts another. Each
 * refresh runs on a thread-pool task and asks the view model for items. It then marshals each item
 * back to the UI thread, adding a row and, for items that carry fields, a collapsible panel of
 * those fields. Unloading the window disposes the view model.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.Logging;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IpOutputAssembly.xaml
    /// </summary>
    public partial class IpOutputAssembly : PersistedLocationWindow
    {
        readonly object m_lock = new();
        /// <summary>
        /// Maps each parameter to whether it is shown across several lines and to an optional
        /// header; the whole table is passed unchanged to MakeDisplayItems, whose results become
        /// the rows.
        /// </summary>
        readonly Dictionary<ParameterKeys, (bool MultiLine, string? Header)> m_displayParams = new()
        {
            { ParameterKeys.PNID_IP_CONTROLWORD, (MultiLine: true, Header: "Controlword Fields") },
            { ParameterKeys.U_PROFILE_MOVE_VELMAX, (MultiLine: false, Header: "Target Velocity") },
            { ParameterKeys.TargetVelocityUnits, (MultiLine: false, Header: null) },
            { ParameterKeys.PNID_IP_TARGET_POS, (MultiLine: false, Header: "Target Position") },
            { ParameterKeys.PNID_IP_TARGET_TORQUE, (MultiLine: false, Header: "Target Torque") },
            { ParameterKeys.TargetTorqueUnits, (MultiLine: false, Header: null) },
            { ParameterKeys.DriveResponseStatus, (MultiLine: false, Header: null) },
            { ParameterKeys.ParameterNumberVal, (MultiLine: false, Header: "Get/Set Parameter Number") },
            { ParameterKeys.ParameterValueVal, (MultiLine: false, Header: "Get/Set Parameter Value") },
        };

        public IpOutputAssembly()
        {
            InitializeComponent();

            Loaded += IpOutputAssembly_Loaded;
            Unloaded += IpOutputAssembly_Unloaded;
        }

        private void IpOutputAssembly_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes itself so the subscription and the first refresh happen only once, even
            // if the window is loaded again.
            Loaded -= IpOutputAssembly_Loaded;

            var dataContext = GetDataContext();
            if (dataContext is null)
                return;

            dataContext.PropertyChanged += IpAssemblyVm_PropertyChanged;
            RefreshAsync();
        }

        private void IpOutputAssembly_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= IpOutputAssembly_Unloaded;
            var dataContext = GetDataContext();
            dataContext?.Dispose();
        }

        private void IpAssemblyVm_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RefreshAsync();
        }

        private void RefreshAsync()
        {
            // The task is discarded, so the caller returns at once and nothing here observes an
            // exception from LoadIpAssemblies.
            _ = Task.Run(LoadIpAssemblies);
        }

        private void LoadIpAssemblies()
        {
            var dataContext = GetDataContext();
            if (dataContext is null)
                return;

            lock (m_lock)
            {
                Dispatcher.Invoke(() => IpOutputListView.Items.Clear());

                foreach (var data in dataContext.MakeDisplayItems(m_displayParams))
                {
                    // This loop runs on a pool thread, so each item's controls are created on the UI
                    // thread, with one dispatcher call per item.
                    Dispatcher.Invoke(() =>
                    {
                        IpOutputListView.Items.Add(new IpReportItem(data));

                        // Items without fields get only their row; this return leaves the lambda, not
                        // the loop.
                        if (data.Fields == null)
                            return;

                        var panel = new StackPanel { Orientation = Orientation.Vertical };

                        foreach (var field in data.Fields)
                            panel.Children.Add(new IpReportFieldItem(field));

                        IpOutputListView.Items.Add(HelperFunctions.CreateExpander(panel, "ControlWord Fields"));
                    });
                }
            }
        }

        private IpAssemblyVM? GetDataContext()
        {
            // DataContext is read through the dispatcher because LoadIpAssemblies calls this from
            // a pool thread; on the UI thread, Invoke runs the delegate directly.
            var dataContext = Dispatcher.Invoke(() => DataContext);
            return dataContext as IpAssemblyVM;
        }
    }
}
