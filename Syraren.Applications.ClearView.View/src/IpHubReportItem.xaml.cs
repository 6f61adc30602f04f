/*
 * Displays one assembly entry of a hub report, storing it in the Item dependency property; an
 * optional constructor adjusts margin and border for indented or header rows.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IpHubReportItem.xaml
    /// </summary>
    public partial class IpHubReportItem
    {
        public IpHubReportItem(AssemblyEntry item)
        {
            InitializeComponent();
            Item = item;
        }

        /// <summary>
        /// Header is applied after tabbed, so its margin wins: tabbed and header together give a
        /// left margin of -5, not 20.
        /// </summary>
        public IpHubReportItem(AssemblyEntry item, bool tabbed, bool header = false)
            : this(item)
        {
            if (tabbed == true)
            {
                Margin = new Thickness(20, 0, 0, 0);
            }

            if(header == true)
            {
                BorderThickness = new Thickness(0,0,0,0);
                Margin = new Thickness(-5, 0, 0, 0);
            }
        }

        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(AssemblyEntry), typeof(IpHubReportItem));

        public AssemblyEntry Item
        {
            get { return (AssemblyEntry)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        /// <summary>
        /// Returns the entry's label, so a list showing this control without a template displays
        /// that text.
        /// </summary>
        public override string ToString()
        {
            return Item.Label;
        }
    }
}
