/*
 * Shows message boxes one at a time as modal windows and lets other threads block until none is
 * open. Show marks a box open, which resets a manual-reset event, then opens the window through a
 * shared window manager. On closing, the handler runs the view model's action if no result was
 * chosen, then marks the box closed, which sets the event again. Concurrent callers queue on a
 * lock, and a UI-thread caller is rejected while a box is open.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// This is just a collection of window managers for different tool windows
    /// </summary>
    public static class MessageBoxWindowCommand
    {
        public static bool IsMessageBoxOpen
        {
            get { return s_isMessageBoxOpen; }
            // Setting the flag also drives the event: opening resets it so that WaitForMessageBox
            // blocks, and closing sets it to release waiters.
            private set
            {
                s_isMessageBoxOpen = value;

                if (s_isMessageBoxOpen)
                {
                    MessageBoxClearedEvent.Reset();
                }
                else
                {
                    MessageBoxClearedEvent.Set();
                }
            }
        }

        public static void WaitForMessageBox()
        {
            MessageBoxClearedEvent.WaitOne();
        }

        public static MessageBoxResult Show(Window owner, MessageBoxParamGroup paramGroup)
        {
            // This compares the current thread's dispatcher with the application's, so only calls
            // made from the UI thread are rejected; other threads go on to queue on the lock.
            if (IsMessageBoxOpen && System.Windows.Threading.Dispatcher.CurrentDispatcher == Application.Current.Dispatcher)
                throw new InvalidOperationException("The UI thread cannot be used to create a MessageBox while another is open!");

            lock (MsgBoxLock)
            {
                IsMessageBoxOpen = true;

                MessageBoxVM vm = new MessageBoxVM(paramGroup);

                WindowManager.OpenModalWithDataContext(owner, vm, 
                    (object sender, System.ComponentModel.CancelEventArgs e) =>
                    {
                        // Closing without a choice still runs the action command, so the view
                        // model can set a result. If the result stays null, Show returns None.
                        if (vm.Result == null)
                            vm.ActionCommand.Execute(null);

                        IsMessageBoxOpen = false;
                    });
                // Blocks until the closing handler has cleared the open flag and set the event.
                MessageBoxClearedEvent.WaitOne();

                return vm.Result ?? MessageBoxResult.None;
            }
        }

        public static ICommand Close { get { return WindowManager.Close; } }

        private static readonly WindowManager<MessageBoxWindow> WindowManager = new WindowManager<MessageBoxWindow>();
        /// <summary>
        /// Starts signalled, since no box is open at first.
        /// </summary>
        private static readonly ManualResetEvent MessageBoxClearedEvent = new ManualResetEvent(true);

        private static readonly object MsgBoxLock = new object();
        private static bool s_isMessageBoxOpen = false;
    }
}
