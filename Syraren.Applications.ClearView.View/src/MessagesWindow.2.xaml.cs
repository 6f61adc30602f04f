/*
 * Shows the events held by a Messages collection as colored lines in a flow document paragraph,
 * and keeps the view scrolled to the bottom. Handlers attached in the constructor rebuild the
 * whole paragraph when the collection is cleared and append one line for each new exception event.
 * OnClosing detaches those handlers and then disposes the collection. A key filter swallows F3 and
 * auto-repeated presses of the Print, Refresh and Save gestures.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
    public partial class MessagesWindow : PersistedLocationWindow
    {
        public MessagesWindow()
        {
            InitializeComponent();
            // The field initializer has already created m_messages, so it is non-null here.
            DataContext = m_messages;
            m_messages.NewException.AddHandler(EventCollection_NewException);
            m_messages.Cleared.AddHandler(EventCollection_Cleared);
            // m_scroller is still null at this point, so this first fill does not scroll;
            // SetupScrollViewer scrolls once the reader has loaded.
            Refresh();
            reader.Focus();

            // Find the scroller so we can scroll to the bottom
            reader.Loaded += SetupScrollViewer;
            // ApplicationCommands.Find is static, so clearing its gestures removes them for every
            // element in the process, not just this window.
            ApplicationCommands.Find.InputGestures.Clear();
            m_gestures = ApplicationCommands.Print.InputGestures.Cast<KeyGesture>().ToList();
            m_gestures.AddRange(NavigationCommands.Refresh.InputGestures.Cast<KeyGesture>());
            m_gestures.AddRange(ApplicationCommands.Save.InputGestures.Cast<KeyGesture>());
        }

        private void SetupScrollViewer(object sender, RoutedEventArgs e)
        {
            // The "as" cast leaves m_scroller null if the template has no such part, and every
            // later scroll is then skipped by the null-conditional calls.
            m_scroller = reader.Template.FindName("PART_ContentHost", reader) as ScrollViewer;
            m_scroller?.ScrollToBottom();
            // Unsubscribing makes this lookup run only once.
            reader.Loaded -= SetupScrollViewer;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            m_messages.NewException.RemoveHandler(EventCollection_NewException);
            m_messages.Cleared.RemoveHandler(EventCollection_Cleared);
            // The handlers are removed before disposing, so no event reaches a disposed
            // collection.
            m_messages.Dispose();
            DataContext = null;
        }

        private void EventCollection_NewException(object sender, EventEventArgs e)
        {
            AddEvent(e.Event);
        }

        private void EventCollection_Cleared(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Refreshes flow document from event collection
        /// </summary>
        private void Refresh()
        {
            // Invoke is synchronous, so a Cleared notification raised off the UI thread waits
            // until the paragraph is rebuilt; the wait cursor is restored afterwards.
            Dispatcher.Invoke((Action)(() =>
            {
                var cursor = Cursor;
                Cursor = Cursors.Wait;
                paragraph.Inlines.Clear();
                foreach (var exception in m_messages.Items)
                {
                    var inline = CreateLineFromEvent(exception);
                    paragraph.Inlines.Add(inline);
                    paragraph.Inlines.Add(new LineBreak());
                }
                m_scroller?.ScrollToBottom();
                Cursor = cursor;
            }));
        }

        /// <summary>
        /// Adds an event to UI
        /// </summary>
        /// <param name="e">The event to add</param>
        private void AddEvent(IEvent e)
        {
            // BeginInvoke only queues the work, so the NewException handler returns without
            // waiting for the UI.
            Dispatcher.BeginInvoke((Action) (() =>
            {
                var inline = CreateLineFromEvent(e);
                paragraph.Inlines.Add(inline);
                paragraph.Inlines.Add(new LineBreak());
                m_scroller?.ScrollToBottom();
            }));
        }

        /// <summary>
        /// Converts event to text block
        /// </summary>
        /// <param name="e">The event to convert</param>
        private Inline CreateLineFromEvent(IEvent e)
        {
            var run = new Run(e.ToString());
            var foregroundColor = System.Windows.Media.Colors.Black;
            // Only Error changes the color; every other severity stays black.
            switch (e.Severity)
            {
                case EventSeverity.Error:
                    foregroundColor = System.Windows.Media.Colors.Red;
                    break;
            }
            var foreground = new System.Windows.Media.SolidColorBrush(foregroundColor);
            // BeginTime is negative for past events, so the clock starts as if it had run that
            // long. For example, an event 3 s old dims 2 s after display, and one older than 5 s
            // dims at once.
            var animation = new ColorAnimationUsingKeyFrames()
            {
                Duration = new Duration(TimeSpan.FromSeconds(5)),
                BeginTime = e.Timestamp - DateTime.Now,
            };
            // A single frame with the default uniform key time is applied at the end of the 5 s.
            // Color.Multiply scales every channel, alpha included, by 0.8.
            var frame = new DiscreteColorKeyFrame(System.Windows.Media.Color.Multiply(foregroundColor, 0.8f));
            animation.KeyFrames.Add(frame);
            foreground.BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, animation);
            run.Foreground = foreground;

            return run;
        }

        private void Refresh_Requested(object sender, ExecutedRoutedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Prompts user to save file
        /// </summary>
        private void Save_Click(object sender, ExecutedRoutedEventArgs e)
        {
            m_messages.PromptSave();
        }

        /// <summary>
        /// Clears out list of events
        /// </summary>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            m_messages.Clear();
        }

        /// <summary>
        /// Prevents default action of some common key gestures from working
        /// </summary>
        private void MessagesWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // && binds tighter than ||, so F3 is always swallowed, while the collected gestures
            // are swallowed only on auto-repeat.
            e.Handled = e.Key == Key.F3 || e.IsRepeat && m_gestures.Exists(g => g.Matches(this, e));
        }

        /// <summary>
        /// Stays null until SetupScrollViewer finds the template part.
        /// </summary>
        private ScrollViewer m_scroller;
        private readonly Messages m_messages = new Messages();
        // We want to be able to disable Print, F5, and Ctrl+S
        private readonly System.Collections.Generic.List<KeyGesture> m_gestures;
    }
}
