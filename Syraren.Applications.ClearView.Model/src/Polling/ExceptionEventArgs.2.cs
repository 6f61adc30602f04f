/*
 * Carries an exception raised during a refresh to NewException handlers.
 */
using System;

namespace Syraren.Applications.ClearView.Model.Polling
{
    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception e)
        {
            Exception = e;
        }

        public Exception Exception { get; }
    }
}
