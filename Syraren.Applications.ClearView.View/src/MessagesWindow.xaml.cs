/*
 * Shows the shared message history as a scrolling log. The constructor fills a single paragraph
 * from the static MessageWindowVM.Messages list. After that, each logged message arrives through
 * an event and is appended on the UI thread. Every entry is a coloured run followed by a line
 * break, and the view jumps to the bottom once the viewer's template has loaded. Closing the
 * window detaches the handler and disposes the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Documents;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;

namespace Syraren.Applications.ClearView.View
{
	public partial class MessagesWindow : PersistedLocationWindow
	{
		/// <summary>
		/// Create a new instance of <see cref="MessagesWindow"/>.
		/// </summary>
		public MessagesWindow()
		{
			InitializeComponent();
			DataContext = m_messages = new MessageWindowVM();
			MessageWindowLogger.NewMessageEvent.AddHandler(Messages_NewMessage);

			// The scroller is still null at this point, so scrolling to the end waits for
			// Reader_Loaded.
			Refresh(); //Init with all history
			reader.Focus();
			reader.Loaded += Reader_Loaded;

			// Clearing Find's gestures turns off the viewer's own find shortcut. The Print,
			// Refresh and Save gestures are collected so MessagesWindow_PreviewKeyDown can swallow
			// their auto-repeats.
			ApplicationCommands.Find.InputGestures.Clear();
			m_gestures = new List<KeyGesture>();
			m_gestures.AddRange(ApplicationCommands.Print.InputGestures.Cast<KeyGesture>());
			m_gestures.AddRange(NavigationCommands.Refresh.InputGestures.Cast<KeyGesture>());
			m_gestures.AddRange(ApplicationCommands.Save.InputGestures.Cast<KeyGesture>());
		}
		private void Reader_Loaded(object sender, RoutedEventArgs e)
		{
			// The ScrollViewer exists only once the template is applied. It is looked up once and
			// reused by Refresh and AddMessage, and the handler then detaches itself so it runs
			// only once.
			m_scroller = reader.Template.FindName("PART_ContentHost", reader) as ScrollViewer;
			m_scroller?.ScrollToBottom();
			reader.Loaded -= Reader_Loaded;
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			MessageWindowVM.NewMessage.RemoveHandler(Messages_NewMessage);
			m_messages.Dispose();
			DataContext = null; //force destruction
		}
		private void Messages_NewMessage(object sender, NewMessageEventArgs a) => AddMessage(a.Message, a.Timestamp, a.IsError);
		private void Messages_Cleared(object sender, EventArgs e) => Refresh();

		/// <summary>
		/// Rebuilds the whole log synchronously on the UI thread and shows a wait cursor meanwhile.
		/// Each tuple holds the text, the timestamp and the error flag, in that order.
		/// </summary>
		private void Refresh() => Dispatcher.Invoke(() => 
		{
			var cursor = Cursor;
			Cursor = Cursors.Wait;
			paragraph.Inlines.Clear();
			foreach (var t in MessageWindowVM.Messages)
			{
				var text = t.Item1;
				var time = t.Item2;
				var isError = t.Item3;
				var newInline = CreateInlineFromString(text, time, isError);
				paragraph.Inlines.Add(newInline);
				paragraph.Inlines.Add(new LineBreak());
			}
			m_scroller?.ScrollToBottom();
			Cursor = cursor;
		});

		private void AddMessage(string message, DateTime timestamp, bool isError)
		{
			// BeginInvoke queues the append without blocking the thread that logged the message.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				var newInline = CreateInlineFromString(message, timestamp, isError);
				paragraph.Inlines.Add(newInline);
				paragraph.Inlines.Add(new LineBreak());
				m_scroller?.ScrollToBottom();
			}));
		}

		/// <summary>
		/// The brush is black, or red for errors, and the dimmed colour scales each of its channels
		/// by 0.8. BeginTime is the message's age as a negative offset, and the single discrete key
		/// frame sits at the 5 s mark. So a message that is 2 s old when drawn dims 3 s later, and
		/// one older than 5 s shows dimmed at once. The dimmed colour holds afterwards.
		/// </summary>
		private static Inline CreateInlineFromString(string message, DateTime timestamp, bool isError)
		{
			var run = new Run(message);
			Color color = Colors.Black;
			if (isError)
				color = Colors.Red;
			Brush brush = new SolidColorBrush(color);
			var animation = new ColorAnimationUsingKeyFrames()
			{
				Duration = new Duration(new TimeSpan(0, 0, 5)),
				BeginTime = timestamp - DateTime.Now
			};
			var key = new DiscreteColorKeyFrame(Color.Multiply(color, 0.8f));
			animation.KeyFrames.Add(key);
			brush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
			run.Foreground = brush;
			return run;
		}

		private void Refresh_Requested(object sender, ExecutedRoutedEventArgs e)
			=> Refresh();
		private void Save_Click(object sender, ExecutedRoutedEventArgs e)
			=> m_messages.PromptSave();
		private void Clear_Click(object sender, RoutedEventArgs e)
		{
			// Empties the shared history first so that Refresh redraws an empty paragraph.
			MessageWindowVM.ClearMessages();
			Refresh();
		}

		/// <summary>
		/// Always swallows F3, and swallows any auto-repeat of the Print, Refresh or Save gestures,
		/// so holding a shortcut down runs its command once.
		/// </summary>
		private void MessagesWindow_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			//Sometimes key up and down events get buffered... don't ask me...
			e.Handled = e.Key == Key.F3 || e.IsRepeat && m_gestures.Exists(g => g.Matches(this, e));
		}

		private readonly MessageWindowVM m_messages;
		private ScrollViewer m_scroller;
		private readonly List<KeyGesture> m_gestures;
	}
}
