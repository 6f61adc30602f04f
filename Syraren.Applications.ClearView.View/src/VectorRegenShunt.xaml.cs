/*
 * Builds a WPF window from its XAML markup; its single constructor does nothing beyond loading the
 * content declared there.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for VectorRegenShunt.xaml
    /// </summary>
    public partial class VectorRegenShunt : Window
    {
        #region Constructors
        public VectorRegenShunt()
        {
            InitializeComponent();
            
        }
        #endregion


    }
}
