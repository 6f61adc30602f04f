/*
 * Closes the standard Windows dialogs (file open/save, print, message boxes) that the UI thread
 * has open, for instance when the active node changes under them. Those dialogs are not WPF
 * windows, so they are found by their Win32 dialog class on the calling thread and sent a close
 * message.
 * The attached property DialogResult lets a view-model close its own window: bound on a Window to
 * the view-model's DialogResult, a change is passed to the Window's DialogResult when the window
 * was shown modally, which closes it, and otherwise closes the window.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Syraren.Utilities.MvvmToolKit
{
    /// <summary>
    /// Closes the standard dialogs open on the calling thread, and through the attached property
    /// DialogResult closes a WPF window when its view-model sets a dialog result.
    /// </summary>
    public static class DialogCloser
    {
        #region Private Members

        // The Win32 window class of standard dialog boxes
        private const string DialogClassName = "#32770";

        private const uint WM_CLOSE = 0x0010;

        private delegate bool EnumThreadWndProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumThreadWindows(uint dwThreadId, EnumThreadWndProc lpfn, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        #endregion

        #region Attached Properties

        /// <summary>
        /// Set on a Window, usually bound to its view-model's DialogResult. When it changes, the
        /// window's DialogResult is set if the window was shown modally, otherwise the window is
        /// closed.
        /// </summary>
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached("DialogResult", typeof(bool?), typeof(DialogCloser),
                new PropertyMetadata(null, DialogResultChanged));

        /// <summary>
        /// Gets the DialogResult attached property of target.
        /// </summary>
        public static bool? GetDialogResult(DependencyObject target)
        {
            return (bool?)target.GetValue(DialogResultProperty);
        }

        /// <summary>
        /// Sets the DialogResult attached property of target.
        /// </summary>
        public static void SetDialogResult(DependencyObject target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sends a close message to every standard dialog open on the calling thread. Call it on
        /// the UI thread.
        /// </summary>
        public static void Execute()
        {
            EnumThreadWindows(GetCurrentThreadId(), (hWnd, lParam) =>
            {
                var className = new StringBuilder(256);
                GetClassName(hWnd, className, className.Capacity);
                if (className.ToString() == DialogClassName)
                {
                    PostMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                }
                return true;
            }, IntPtr.Zero);
        }

        #endregion

        #region Private Methods

        private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Window window)
            {
                try
                {
                    // Setting it on a window shown by ShowDialog closes the window.
                    window.DialogResult = (bool?)e.NewValue;
                }
                catch (InvalidOperationException)
                {
                    // The window was not shown modally.
                    try
                    {
                        window.Close();
                    }
                    catch (InvalidOperationException)
                    {
                        // The window is already closing, e.g. a Closing handler ran the
                        // view-model's cancel command, or it has closed.
                    }
                }
            }
        }

        #endregion
    }
}
