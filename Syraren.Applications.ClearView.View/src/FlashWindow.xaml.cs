/*
 * Hosts the firmware update view model as its DataContext and closes itself when the view model
 * raises WindowClosed. The window refuses to close while flashing is not idle, and it keeps the
 * message list scrolled to the newest entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;
using Syraren.Applications.ClearView.View;
using Syraren.Applications.ClearView.ViewModel;

// ReSharper disable once CheckNamespace


namespace Syraren.Applications.ClearView.View
{
	/// <summary>
	/// Interaction logic for FlashWindow.xaml
	/// </summary>
	public partial class FlashWindow
	{
		private readonly FirmwareUpdateVM m_firmwareUpdateVm;

		public FlashWindow()
		{
			InitializeComponent();
			DataContext = m_firmwareUpdateVm = new FirmwareUpdateVM();
			m_firmwareUpdateVm.WindowClosed.AddHandler(FwUpdateVm_WindowClosed);

			Closing += FlashWindow_Closing;

			((INotifyCollectionChanged) MessagesListBox.Items).CollectionChanged += MessagesWindow_CollectionChanged;
		}

		~FlashWindow()
		{
			m_firmwareUpdateVm.WindowClosed.RemoveHandler(FwUpdateVm_WindowClosed);
			((INotifyCollectionChanged) MessagesListBox.Items).CollectionChanged -= MessagesWindow_CollectionChanged;
			m_firmwareUpdateVm.Dispose();
		}

		private void FlashWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing is cancelled while FlashIdle is false. Only a close that goes through
			// detaches the handler and disposes the view model.
			e.Cancel = !m_firmwareUpdateVm.FlashIdle;
			if (!e.Cancel)
			{
				m_firmwareUpdateVm.WindowClosed.RemoveHandler(FwUpdateVm_WindowClosed);
				m_firmwareUpdateVm.Dispose();
			}
		}

		private void FwUpdateVm_WindowClosed(object sender, EventArgs args)
		{
			// Dispatcher.Invoke runs Close on the window's UI thread, even when WindowClosed is
			// raised from another thread.
			Dispatcher.Invoke(() => Close());
		}

		private void MessagesWindow_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// FindName returns null if the template has no part with this name, so scrolling is
			// skipped.
			if (MessagesListBox.Template.FindName("MessagesScrollViewer", MessagesListBox) is ScrollViewer scroll)
			{
				scroll.ScrollToBottom();
			}
		}
	}
}
