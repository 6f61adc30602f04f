/*
 * Immutable log entry holding its displayed text, its error flag and the local time it was
 * created.
 */
using System;

namespace Syraren.Applications.ClearView.Model.Helpers
{
    /// <summary>
    /// Message container for displaying to the user.  Timestamp + container of message and error state
    /// </summary>
    public class Message
    {
        public Message(string text, bool isError)
        {
            Text = text;
            IsError = isError;
            // Set at construction, apart from any time already written into Text.
            Timestamp = DateTime.Now;
        }

        public string Text { get; }

        public DateTime Timestamp { get; }

        public bool IsError { get; }
    }
}
