/*
 * A Button subclass with XAML-defined content; the constructor only loads that markup and adds no
 * logic.
 */
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.ViewModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EnableButton.xaml
    /// </summary>
    public partial class EnableButton : Button
    {
        //
        // Constructors.
        //

        public EnableButton()
        {
            InitializeComponent();
        }
    }
}
