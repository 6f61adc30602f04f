/*
 * Process-wide window helpers. It holds the global message-box delegates that the model and view
 * models call without knowing the view, keeps track of the windows shown modally through
 * WindowManager so that they can be found and reactivated, and adds to a window the Win32 hook
 * that flashes the open modal window when the user clicks a window the modal one disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Syraren.Utilities.MvvmToolKit
{
    /// <summary>
    /// Global message-box delegates, modal-window tracking and Window extension methods.
    /// </summary>
    public static class WindowHelper
    {
        #region Private Members

        private const int WM_SETCURSOR = 0x0020;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_MBUTTONDOWN = 0x0207;
        private const short HTERROR = -2;

        private const uint FLASHW_ALL = 0x00000003;
        private const uint FlashCount = 4;

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        // Modal windows shown through WindowManager, the most recent last
        private static readonly List<Window> s_modalWindows = new List<Window>();

        private static readonly object s_modalLock = new object();

        #endregion

        #region Property Methods

        /// <summary>
        /// Shows a message box on behalf of code that has no window of its own. The view sets it
        /// once at start-up; until then a message box answers None.
        /// </summary>
        public static MessageBoxCreator ShowMessageBoxGlobal { get; set; } = p => MessageBoxResult.None;

        /// <summary>
        /// Blocks the calling thread until any open message box has closed. The view sets it once
        /// at start-up; until then it returns at once.
        /// </summary>
        public static Action WaitForMessageBoxGlobal { get; set; } = () => { };

        #endregion

        #region Public Methods

        /// <summary>
        /// Tells whether a window shown modally through WindowManager is still open.
        /// </summary>
        public static bool IsModalWindowOpen() => TopModalWindow() != null;

        /// <summary>
        /// Brings the most recent open modal window back to the front, if one is open and visible.
        /// </summary>
        public static void TryReactivateModalWindow()
        {
            var modal = TopModalWindow();
            if (modal != null && modal.IsVisible)
            {
                modal.Activate();
            }
        }

        /// <summary>
        /// Makes a click on window, while a modal window has disabled it, bring the modal window
        /// to the front and flash it. Call once the window's handle exists (OnSourceInitialized).
        /// </summary>
        /// <param name="window">The window watched for clicks</param>
        public static void AddModalFlicker(this Window window)
        {
            var source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
            source?.AddHook(ModalFlickerHook);
        }

        /// <summary>
        /// When window is activated while a modal window is open, hands the activation on to the
        /// modal window so it stays in front of the window it blocks.
        /// </summary>
        /// <param name="window">The window that was activated</param>
        public static void ActivateWindow(this Window window)
        {
            var modal = TopModalWindow();
            if (modal != null && !ReferenceEquals(modal, window) && modal.IsVisible)
            {
                modal.Activate();
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Records window as shown modally, until it closes.
        /// </summary>
        internal static void AddModalWindow(Window window)
        {
            lock (s_modalLock)
            {
                s_modalWindows.Add(window);
            }
            window.Closed += ModalWindow_Closed;
        }

        #endregion

        #region Private Methods

        private static void ModalWindow_Closed(object sender, EventArgs e)
        {
            var window = (Window)sender;
            window.Closed -= ModalWindow_Closed;
            lock (s_modalLock)
            {
                s_modalWindows.Remove(window);
            }
        }

        private static Window TopModalWindow()
        {
            lock (s_modalLock)
            {
                return s_modalWindows.LastOrDefault();
            }
        }

        private static IntPtr ModalFlickerHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SETCURSOR)
            {
                // A disabled window gets WM_SETCURSOR with the hit-test code HTERROR in the low
                // word and the mouse message that caused it in the high word.
                long value = lParam.ToInt64();
                short hitTest = unchecked((short)(value & 0xFFFF));
                int mouseMsg = (int)((value >> 16) & 0xFFFF);
                if (hitTest == HTERROR &&
                    (mouseMsg == WM_LBUTTONDOWN || mouseMsg == WM_RBUTTONDOWN || mouseMsg == WM_MBUTTONDOWN))
                {
                    var modal = TopModalWindow();
                    if (modal != null && modal.IsVisible)
                    {
                        modal.Activate();
                        var info = new FLASHWINFO
                        {
                            cbSize = (uint)Marshal.SizeOf<FLASHWINFO>(),
                            hwnd = new WindowInteropHelper(modal).Handle,
                            dwFlags = FLASHW_ALL,
                            uCount = FlashCount,
                            dwTimeout = 0
                        };
                        FlashWindowEx(ref info);
                    }
                }
            }
            return IntPtr.Zero;
        }

        #endregion
    }
}
