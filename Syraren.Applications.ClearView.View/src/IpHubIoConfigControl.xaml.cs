/*
 * Snaps the configuration box back to a plain entry after each selection change. The selected
 * value's string form becomes both key and value of a KeyValuePair. Because KeyValuePair compares
 * by content, the box then selects the item equal to that pair.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Applications.ClearView.ViewModel.Node.Io;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IpHubIoConfigControl.xaml
    /// </summary>
    public partial class IpHubIoConfigControl : UserControl
    {
        /// <summary>
        /// Each instance returns the same shared WindowManager.Instance.
        /// </summary>
        public WindowManager WindowManager { get; } = WindowManager.Instance;

        public IpHubIoConfigControl()
        {
            InitializeComponent();

            ConfigComboBox.SelectionChanged += ConfigComboBox_SelectionChanged;
        }

        private void ConfigComboBox_SelectionChanged(object sender, EventArgs e)
        {
            //Handle changing to and from motor
            string selectedValue = ConfigComboBox.SelectedValue?.ToString();
            // With nothing selected the value is null, and the selection is left as it is.
            if (selectedValue != null)
            {
                //Now force the item to the back to the item with the same value but not motor
                ConfigComboBox.SelectedItem = new KeyValuePair<string, string>(selectedValue, selectedValue);
            }
        }

        /// <summary>
        /// Detaches the handler for good; nothing in this control attaches it again.
        /// </summary>
        public void Close()
        {
            ConfigComboBox.SelectionChanged -= ConfigComboBox_SelectionChanged;
        }
    }
}
