/*
 * Window deriving from PersistedLocationWindow whose constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    public partial class PollingStatisticsWindow : PersistedLocationWindow
    {
        public PollingStatisticsWindow()
        {
            InitializeComponent();
        }
    }
}
