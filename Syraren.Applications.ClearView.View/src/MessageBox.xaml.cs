/*
 * A modal message window that puts keyboard focus on its right-hand button once loaded. While the
 * pointer is over it, it swaps any application-wide override cursor for the arrow, and it puts the
 * saved override back when the window closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for MessageBox.xaml
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        public MessageBoxWindow()
        {
            InitializeComponent();

            Loaded += AddFocusHandler;

            QueryCursor += OverrideCursorHandler;
            Closed += RestoreCursorHandler;

            m_storedCursorOverride = null;
        }

        private void AddFocusHandler(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Keyboard.Focus(RightButton);
        }

        private void OverrideCursorHandler(object sender, System.Windows.Input.QueryCursorEventArgs e)
        {
            // Returning early when the override is already the arrow keeps the stored value from
            // being overwritten with the arrow on later queries, so the earlier cursor can still
            // be restored.
            if (System.Windows.Input.Mouse.OverrideCursor == System.Windows.Input.Cursors.Arrow)
                return;

            m_storedCursorOverride = System.Windows.Input.Mouse.OverrideCursor;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void RestoreCursorHandler(object sender, System.EventArgs e)
        {
            // Closed removes all three handlers, then restores the saved override. If nothing was
            // ever stored, this sets the override to null.
            Loaded -= AddFocusHandler;

            QueryCursor -= OverrideCursorHandler;
            Closed -= RestoreCursorHandler;

            System.Windows.Input.Mouse.OverrideCursor = m_storedCursorOverride;
        }

        System.Windows.Input.Cursor m_storedCursorOverride;
    }
}
