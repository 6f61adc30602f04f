/*
 * A location-persisting window holding two pageable text boxes, with no code beyond loading its
 * markup.
 */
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
