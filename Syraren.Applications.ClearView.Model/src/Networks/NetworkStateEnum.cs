/*
 * Lists the states a network can be in, each with a display text in its Description attribute.
 * Several texts hold '\n' line breaks, and some end with a trailing one.
 */
using System.ComponentModel;

namespace Syraren.Applications.ClearView.Model.Networks
{
    public enum NetworkStateEnum
    {
        /// <summary>
        /// The only negative value; the states from Offline upward run from 0 to 13 with no gaps.
        /// </summary>
        [Description("Uninitialized")]
        Unknown = -1,

        [Description("Offline")]
        Offline = 0,

        [Description("Online")]
        Online = 1,

        [Description("Resetting")]
        Resetting = 2,

        [Description("Sending")]
        Sending = 3,

        [Description("No Network\nController Detected\n")]
        NoNetController = 4,

        [Description("Changing\nNetwork\nController\n")]
        ChangingNetController = 5,

        [Description("No Port Available")]
        NoPort = 6,

        [Description("Online with\nNo Tests Running")]
        OnlineNoTest = 7,

        [Description("Flash Mode")]
        FlashMode = 8,

        /// <summary>
        /// Has the same description text as BaudChanging, so a lookup from display text back to a
        /// value cannot tell these two states apart.
        /// </summary>
        [Description("Changing\nNet Rate")]
        StopNetConfig = 9,

        [Description("Unsupported \nNet Rate")]
        BaudUnsupported = 10,

        [Description("Changing\nNet Rate")]
        BaudChanging = 11,

        [Description("Driver Status\nOnline")]
        DriverOnline = 12,

        [Description("Network Overload")]
        NetOverload = 13
    }
}
