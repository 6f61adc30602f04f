/*
 * Code-behind of the main window: fills the hub list from the device manager whenever a discovery
 * ends or the selected hub's entry changes, starts a discovery on Refresh, and connects to the hub
 * chosen in the list.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.IOHubEthernetConfig.Model;

namespace Syraren.Applications.IOHubEthernetConfig.View
{
    public partial class MainWindow : Window
    {
        private readonly IDeviceManager m_deviceManager;

        public MainWindow(IDeviceManager deviceManager)
        {
            m_deviceManager = deviceManager;
            InitializeComponent();
            m_deviceManager.DevicesRefreshEnd.AddHandler(OnDevicesChanged);
            m_deviceManager.SelectedDeviceUpdated.AddHandler(OnDevicesChanged);
            Closed += (_, _) => m_deviceManager.DevicesRefreshEnd.RemoveHandler(OnDevicesChanged);
            Closed += (_, _) => m_deviceManager.SelectedDeviceUpdated.RemoveHandler(OnDevicesChanged);
        }

        private void OnDevicesChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                DeviceList.ItemsSource = m_deviceManager.Devices.Select(d => d.Info).ToList();
                DeviceList.SelectedIndex = m_deviceManager.SelectedDeviceIndex;
            });
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            m_deviceManager.Refresh();
        }

        private void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = DeviceList.SelectedIndex;
            if (index >= 0 && index != m_deviceManager.SelectedDeviceIndex)
                m_deviceManager.ConnectToDevice(index);
        }
    }
}
