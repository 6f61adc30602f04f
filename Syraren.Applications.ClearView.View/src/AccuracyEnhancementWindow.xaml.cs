/*
 * Code-behind for the accuracy enhancement window, derived from PersistedLocationWindow; its
 * constructor only loads the XAML.
 */
using Syraren.Applications.ClearView.ViewModel;
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    public partial class AccuracyEnhancementWindow : PersistedLocationWindow
    {
        public AccuracyEnhancementWindow()
        {
            InitializeComponent();
        }
    }
}
