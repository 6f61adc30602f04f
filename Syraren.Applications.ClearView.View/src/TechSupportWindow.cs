/*
 * Loads the tech support window's markup and adds a preview key handler that filters a held-down
 * gesture.
 */
using System.Windows;
using System.Windows.Input;

using Syraren.Applications.ClearView.ViewModel.Node.Commands;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for TechSupportWindow.xaml
    /// </summary>
    public partial class TechSupportWindow : PersistedLocationWindow
    {
        public TechSupportWindow()
        {
            InitializeComponent();
        }

        private void TechSupportWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marks the event handled only when it is an auto-repeat that matches
            // ResetNode.PromptGesture, so the first press still reaches later handlers while the
            // repeats of a held gesture stop here.
            e.Handled = e.IsRepeat && ResetNode.PromptGesture.Matches(this, e);
        }
    }
}
