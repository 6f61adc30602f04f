/*
 * Code-behind for DetailedExceptionsWindow; the constructor only loads its XAML markup, so the
 * rest of its behavior comes from that markup and PersistedLocationWindow.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for DetailedExceptionsWindow.xaml
    /// </summary>
    public partial class DetailedExceptionsWindow : PersistedLocationWindow
    {
        public DetailedExceptionsWindow()
        {
            InitializeComponent();
        }


    }
}
