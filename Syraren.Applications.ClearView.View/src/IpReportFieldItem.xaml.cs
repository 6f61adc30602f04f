/*
 * Displays one field of an IP report, taking the field data in its only constructor and storing it
 * in the Item dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IpReportFieldItem.xaml
    /// </summary>
    public partial class IpReportFieldItem
    {
        public IpReportFieldItem(IpAsmParamFieldData item)
        {
            InitializeComponent();
            Item = item;
        }

        /// <summary>
        /// Registered with no default value, so Item is null until the constructor sets it.
        /// </summary>
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(IpAsmParamFieldData), typeof(IpReportFieldItem));

        public IpAsmParamFieldData Item
        {
            get { return (IpAsmParamFieldData)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }
    }
}
