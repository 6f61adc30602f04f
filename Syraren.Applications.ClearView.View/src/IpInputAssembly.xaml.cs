/*
 * Shows a motor's input values in one list. The view model builds display items from the
 * parameters in m_displayParams, and each item becomes a row; an item with fields also gets an
 * expander of field rows right after it. Loading starts once the window is loaded and again on
 * every PropertyChanged of the view model. The work runs on a pool thread and sends each control
 * change to the UI thread, and unloading disposes the view model.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.ConstrainedExecution;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.Logging;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IpInputAssembly.xaml
    /// </summary>
    public partial class IpInputAssembly : PersistedLocationWindow
    {
        private readonly object m_lock = new object();
        /// <summary>
        /// Selects the parameters passed to MakeDisplayItems, each with a flag and a display name;
        /// only STATUS_WORD carries the flag and two entries have no name.
        /// </summary>
        private readonly Dictionary<ParameterKeys, (bool isFlag, string name)> m_displayParams = new Dictionary<ParameterKeys, (bool isFlag, string name)>
        {
            {ParameterKeys.PNID_IP_STATUSWORD, (true, null)         },
            {ParameterKeys.PositionMeas, (false, "Position Actual Value")             },
            {ParameterKeys.VelocityMeas, (false, "Velocity Actual Value")             },
            {ParameterKeys.TorqueMeas, (false, "Torque Actual Value")                 },
            {ParameterKeys.TrackingError, (false, "Following Error Actual Value") },
            {ParameterKeys.RmsLevel, (false, "RMS Level")                                     },
            {ParameterKeys.REPORTED_FAULT_COUNT, (false, null)                                 },
            {ParameterKeys.SUPPORT_GETPARAM_CNT, (false, "Parameter Number")                   },
            {ParameterKeys.SUPPORT_GETPARAM_VAL, (false, "Parameter Value")                    },
        };

        public IpInputAssembly()
        {
            InitializeComponent();

            Loaded += IpInputAssembly_Loaded;
            Unloaded += IpInputAssembly_Unloaded;
        }

        private void IpInputAssembly_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooks itself, so the subscription and the first load happen only once even if the
            // window is loaded again.
            Loaded -= IpInputAssembly_Loaded;
            var vm = GetDataContext();
            if (vm == null)
            {
                return;
            }

            // Every property change of the view model starts another load.
            vm.PropertyChanged += IpAssemblyVm_PropertyChanged;

            RefreshAsync();
        }

        private void IpInputAssembly_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= IpInputAssembly_Unloaded;
            var vm = GetDataContext();
            // The view model is disposed when the window unloads; the handler has already removed
            // itself, so this runs once.
            vm?.Dispose();
        }

        private void IpAssemblyVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshAsync();
        }

        private void RefreshAsync()
        {
            // LoadIpAssemblies runs on a pool thread and reaches controls only through
            // Dispatcher.Invoke, both in GetDataContext and for each item.
            Task.Run(LoadIpAssemblies);
        }

        private void LoadIpAssemblies()
        {
            var dataContext = GetDataContext();
            if (dataContext == null)
            {
                return;
            }

            lock (m_lock)
            {
                Dispatcher.Invoke(() => IpInputListView.Items.Clear());
                foreach (var item in dataContext.MakeDisplayItems(m_displayParams))
                {
                    // Each item's row and its field expander are added in one Invoke, so they stay
                    // next to each other in the list.
                    Dispatcher.Invoke(() =>
                    {
                        IpInputListView.Items.Add(new IpReportItem(item));
                        if (item.Fields != null)
                        {
                            StackPanel statusPanel = new StackPanel();
                            statusPanel.Orientation = System.Windows.Controls.Orientation.Vertical;
                            foreach (var field in item.Fields)
                            {
                                statusPanel.Children.Add(new IpReportFieldItem(field));
                            }
                            IpInputListView.Items.Add(HelperFunctions.CreateExpander(statusPanel, "StatusWord Fields"));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Accesses the dataContext from the main thread and casts it to <see cref="IpAssemblyVM"/>
        /// </summary>
        private IpAssemblyVM GetDataContext()
        {
            object dataContext = null;

            // Called from the pool thread, so DataContext is read through the dispatcher; a
            // context of another type gives null.
            Dispatcher.Invoke(() => dataContext = DataContext);

            return dataContext as IpAssemblyVM;
        }
    }
}
