/*
 * Closes the standard Windows dialogs (file open/save, print, message boxes) that the UI thread
 * has open, for instance when the active node changes under them. Those dialogs are not WPF
 * windows, so they are found by their Win32 dialog class on the calling thread and sent a close
 * message.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Syraren.Utilities.MvvmToolKit
{
    /// <summary>
    /// Closes the standard dialogs open on the calling thread.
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
    }
}
