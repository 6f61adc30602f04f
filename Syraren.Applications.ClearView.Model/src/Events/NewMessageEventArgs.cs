/*
 * Copies the text, error flag and timestamp of a Message into read-only properties for event
 * handlers.
 */
using System;
using Syraren.Applications.ClearView.Model.Helpers;

namespace Syraren.Applications.ClearView.Model.Events
{
    public class NewMessageEventArgs : EventArgs
    {
        public NewMessageEventArgs(Message m)
        {
            // A null argument is replaced with a placeholder Message, so the property reads below
            // never dereference null.
            if (null == m)
                m = new Message("Null message detected", false);

            Message = m.Text;
            IsError = m.IsError;
            Timestamp = m.Timestamp;
        }

        public string Message { get; }
        public DateTime Timestamp { get; }
        public bool IsError { get; }
    }
}
