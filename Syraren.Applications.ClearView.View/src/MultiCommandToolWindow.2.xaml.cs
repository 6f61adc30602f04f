/*
 * Code-behind for MultiCommandToolWindow, a PersistedLocationWindow; the constructor only calls
 * InitializeComponent, so its content is defined entirely in the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using Syraren.Applications.ClearView.Model;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for MultiCommandToolWindow.xaml
    /// </summary>
    public partial class MultiCommandToolWindow : PersistedLocationWindow
    {
        public MultiCommandToolWindow()
        {
            InitializeComponent();
        }
    }
}
