/*
 * Code-behind for ROSetupWindow; its constructor only loads the XAML and sets nothing else.
 */
using Syraren.Applications.ClearView.ViewModel;
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    public partial class ROSetupWindow : Window
    {
        public ROSetupWindow()
        {
            InitializeComponent();
        }
    }
}
