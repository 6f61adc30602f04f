/*
 * Displays one field entry of a hub report: the constructor builds the markup and stores the given
 * entry in the Item dependency property for its bindings.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IpHubReportFieldItem.xaml
    /// </summary>
    public partial class IpHubReportFieldItem
    {
        public IpHubReportFieldItem(AssemblyFieldEntry item)
        {
            InitializeComponent();
            Item = item;
        }

        /// <summary>
        /// The string "Item" must match the CLR property name for XAML and bindings to resolve it.
        /// </summary>
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(AssemblyFieldEntry), typeof(IpHubReportFieldItem));

        public AssemblyFieldEntry Item
        {
            get { return (AssemblyFieldEntry)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }
    }
}
