/*
 * A window whose data context is a new FirmwareUpdateVM that it owns for its whole lifetime. The
 * view model can close the window through its CloseWindow weak event, and a close request is
 * cancelled while FlashIdle is false. Once a close goes through, the handler is detached and the
 * view model disposed. The message list scrolls to its newest entry whenever its items change.
 * FlashWindowCommand shares one WindowManager so that the gesture and the open and close commands
 * all act on this window type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Specialized;
using System.ComponentModel;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for FlashWindow.xaml
    /// </summary>
    public partial class FlashWindow : Window
    {
        private readonly FirmwareUpdateVM m_firmwareUpdateVM;

        public FlashWindow()
        {
            InitializeComponent();
            DataContext = m_firmwareUpdateVM = new FirmwareUpdateVM();

            // The handler is removed again in FlashWindow_Closing before the view model is
            // disposed.
            m_firmwareUpdateVM.CloseWindow.AddHandler(new IWeakEvent<EventArgs>.EventHandler(CloseFlashWindow));

            Closing += FlashWindow_Closing;
            ((INotifyCollectionChanged)MessagesListBox.Items).CollectionChanged += MessagesWindow_CollectionChanged;
        }

        private void FlashWindow_Closing(object sender, CancelEventArgs e)
        {
            // After disposal, later Closing events skip this block, so the window can always
            // close.
            if (!m_firmwareUpdateVM.IsDisposed)
            {                
                // A close raised by CloseFlashWindow is also cancelled here if the flash is not
                // idle.
                e.Cancel = !m_firmwareUpdateVM.FlashIdle;
                if (!e.Cancel)
                {
                    m_firmwareUpdateVM.CloseWindow.RemoveHandler(new IWeakEvent<EventArgs>.EventHandler(CloseFlashWindow));
                    m_firmwareUpdateVM.Dispose();
                }
            }
        }

        private void CloseFlashWindow(object sender, EventArgs args)
        {
            // Dispatcher.Invoke runs Close synchronously on the window's own thread, whichever
            // thread raised the event.
            Dispatcher.Invoke(() => Close());
        }

        private void MessagesWindow_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // FindName gives null if the template is not applied or has no part by this name, and
            // then no scrolling happens.
            if (MessagesListBox.Template.FindName("MessagesScrollViewer", MessagesListBox) is ScrollViewer scrollViewer)
            {
                scrollViewer.ScrollToBottom();
            }
        }
    }

    public static class FlashWindowCommand
    {
        private static readonly WindowManager<FlashWindow> WindowManager = new WindowManager<FlashWindow>();
        public static InputGesture Gesture => WindowManager.Gesture;
        public static string GestureText => WindowManager.GestureText;
        public static System.Windows.Input.ICommand Open => WindowManager.Open;
        public static System.Windows.Input.ICommand OpenModal => WindowManager.OpenModal;
        public static System.Windows.Input.ICommand Close => WindowManager.Close;
    }
}
