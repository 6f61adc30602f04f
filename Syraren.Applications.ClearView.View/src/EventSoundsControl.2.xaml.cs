/*
 * Builds the event sounds control's WPF element tree through InitializeComponent; the class adds
 * no code-behind logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EventSoundsControl.xaml
    /// </summary>
    public partial class EventSoundsControl : UserControl
    {
        public EventSoundsControl()
        {
            InitializeComponent();
        }
    }
}
