/*
 * Plain window for input filtering that only loads its markup.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    public partial class InputFilteringSetup : Window
    {
        public InputFilteringSetup()
        {
            InitializeComponent();
        }
    }
}
