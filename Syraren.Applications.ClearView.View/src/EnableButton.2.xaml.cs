using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EnableButton.xaml
    /// </summary>
    public partial class EnableButton : Button
    {
        public EnableButton()
        {
            InitializeComponent();
        }
    }
}
