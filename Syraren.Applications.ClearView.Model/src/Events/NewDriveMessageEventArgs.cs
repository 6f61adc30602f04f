/*
 * Carries a drive exception, typed cnException, to event handlers through the read-only
 * CnException property.
 */
using System;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Events
{
    public class NewDriveMessageEventArgs : EventArgs
    {
        public NewDriveMessageEventArgs(cnException e)
        {
            CnException = e;
        }

        public cnException CnException { get; }
    }
}
