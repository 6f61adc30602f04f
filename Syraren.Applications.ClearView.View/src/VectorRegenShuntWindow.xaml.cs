/*
 * Plain window for the regen shunt settings; its constructor only loads the markup-defined
 * content.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for VectorRegenShuntWindow.xaml
    /// </summary>
    public partial class VectorRegenShuntWindow : Window
    {
        public VectorRegenShuntWindow()
        {
            InitializeComponent();
        }
    }
}
