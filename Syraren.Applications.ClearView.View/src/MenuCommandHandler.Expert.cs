using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for ParamBrowser.xaml
    /// </summary>
    public partial class ParamBrowser : UserControl
    {
        public ParamBrowser()
        {
            InitializeComponent();
        }
    }
}
