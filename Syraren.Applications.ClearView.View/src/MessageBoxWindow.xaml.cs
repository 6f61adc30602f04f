/*
 * Gives keyboard focus to the rightmost button once loaded and forces an application-wide arrow
 * cursor while the mouse is over the window. When the window closes, it puts back the saved cursor
 * override. The constructor subscribes all three handlers and the close handler removes them, so
 * they last for one showing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Syraren.Utilities.Logging;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for MessageBoxWindow.xaml
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        #region Private Members

        //allows us to return the cursor in all cases when the window closes
        private Cursor m_storedCursorOverride;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for the MessageBoxWindow that wires events to resotre the original cursor state
        /// </summary>
        public MessageBoxWindow()
        {
            // Assigns RightButton, which Window_Loaded focuses.
            InitializeComponent();
            Loaded += Window_Loaded;
            // QueryCursor is raised repeatedly as the mouse moves over the window. Only a raise
            // that finds the override not Arrow saves it, so later raises cannot overwrite the
            // saved value with Arrow.
            QueryCursor += OverrideCursorHandler;
            // If QueryCursor never found a non-Arrow override, nothing was saved, and closing sets
            // Mouse.OverrideCursor to null.
            Closed += RestoreCursorHandler;
            // Null here means there is no override to put back.
            m_storedCursorOverride = null;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handler to make sure that the keyboard still sends messages to the window after it opens
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">A RoutedEventArgs object for the event</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //make sure the keyboard is handled properly
            Keyboard.Focus(RightButton);
        }

        /// <summary>
        /// Overrides the current mouse cursor with the Arrow cursor so that it does not change
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">A QueryCursorEventArgs object for the event</param>
        private void OverrideCursorHandler(object sender, QueryCursorEventArgs e)
        {
            //if the override cursor is already set correctly then exit
            if (Mouse.OverrideCursor == Cursors.Arrow)
                return;

            //store the original override cursor state
            m_storedCursorOverride = Mouse.OverrideCursor;

            //override the cursor to be the arrow
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Restores the interal state of the window back to the original cursor state that it replaced
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">An EventArgs object for the event</param>
        private void RestoreCursorHandler(object sender, EventArgs e)
        {
            //remove the event handlers
            Loaded -= Window_Loaded;
            // Removed before the restore below so a later QueryCursor cannot set Arrow again.
            QueryCursor -= OverrideCursorHandler;
            // Example: a Wait override is active and the mouse enters, so Wait is saved and Arrow
            // is set; on close, Wait is written back.
            Closed -= RestoreCursorHandler;

            //restore the cursor
            Mouse.OverrideCursor = m_storedCursorOverride;
        }

        #endregion
    }
}
