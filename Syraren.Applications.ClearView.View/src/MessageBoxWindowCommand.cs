/*
 * Shows one modal message box at a time and returns the user's result. A lock serializes callers
 * of Show. A ManualResetEvent kept in step with a static flag lets Show and WaitForMessageBox
 * block until the closing handler clears the flag. The UI thread is refused while a box is open.
 */
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;
using System;
using System.Threading;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// This static class allows us to open modal windows to interact with the user using the OpenModal method
    /// </summary>
    public static class MessageBoxWindowCommand
    {
        #region Private Members

        //used to signal when a message box is closed
        private static readonly ManualResetEvent MessageBoxClearedEvent = new ManualResetEvent(true);

        //used to ensure only one MessageBox window can open at a time
        private static readonly object MsgBoxLock = new object();

        //private members for properties
        private static bool s_isMessageBoxOpen = false;

        #endregion

        #region Property Methods

        /// <summary>
        /// Indicates whether a MessageBox is currently open
        /// </summary>
        public static bool IsMessageBoxOpen
        {
            // Read without MsgBoxLock, so the value may change right after it is returned.
            get => s_isMessageBoxOpen;

            // Private so that only Show changes the flag, which keeps it and
            // MessageBoxClearedEvent in step.
            private set
            {
                s_isMessageBoxOpen = value;

                // True resets the event so waiters block. False sets it, releasing every waiter,
                // and it stays signaled until the next box opens. It starts signaled, matching the
                // initial false.
                if (s_isMessageBoxOpen)
                    MessageBoxClearedEvent.Reset();
                else
                    MessageBoxClearedEvent.Set();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Allows a calling thread to wait until any open MessageBox has been closed
        /// before continuing
        /// </summary>
        public static void WaitForMessageBox()
        {
            // Returns at once when no box is open. On the UI thread, blocking here while a box is
            // open would stop that thread from handling the box's closing.
            MessageBoxClearedEvent.WaitOne();
        }

        /// <summary>
        /// Opens a MessageBox with the provided owner and parameters.
        /// Returns the result selected by the user.
        /// </summary>
        /// <param name="owner">The Window that will be the owner of the MessageBoxWindow</param>
        /// <param name="paramGroup">A MessageBoxParamGroup that contains all of the
        /// desired parameters for the MessageBoxWindow</param>
        /// <returns>A MesssageBoxResult containing the user's answer</returns>
        public static MessageBoxResult Show(Window owner, MessageBoxParamGroup paramGroup)
        {
            // If the current thread is the UI thread and a MessageBox is already open (even before it
            // has finished being constructed by WindowManager), throw an exception
            if (IsMessageBoxOpen && Dispatcher.CurrentDispatcher == Application.Current.Dispatcher)
            {
                // Waiting on MsgBoxLock from the UI thread would stall its dispatcher while the
                // other box is shown. The dispatcher check runs only when the flag is true,
                // because && stops at false.
                throw new InvalidOperationException($"The UI thread cannot be used to create a MessageBox while" +
                                                    $" another is open!");
            }

            //only allow one message box at a time by having any other thread wait
            lock (MsgBoxLock)
            {
                // Set inside the lock and before the window opens, so the event is already reset
                // for this box.
                IsMessageBoxOpen = true;

                //create the view model we need for the MessageBox with the params
                var vm = new MessageBoxVM(paramGroup);

                //open the modal window
                WindowManager.Instance.OpenModalWithDataContext(owner, "MessageBoxWindow", vm,
                    new CancelEventHandler((sender, e) =>
                    {
                        //always provide a final MsgBoxResult when none is provided
                        if (vm.Result == null)
                        {
                            //execute the command that contains the default result since it is always the last button
                            vm.ActionCommand.Execute(null);
                        }
                        // Cleared only after the command above has run, because clearing it sets
                        // the event and lets Show read vm.Result. A Result still null then becomes
                        // MessageBoxResult.None.
                        IsMessageBoxOpen = false;
                    }));

                // Block any other threads from using MessageBoxes until this one is
                // done processing the last one (indicated by the event being set),
                // which allows us to return in a defined way
                MessageBoxClearedEvent.WaitOne();

                //return the MessageBoxResult that was selected
                return (vm.Result == null) ? MessageBoxResult.None : vm.Result.Value;
            }     
        }

        #endregion
    }
}
