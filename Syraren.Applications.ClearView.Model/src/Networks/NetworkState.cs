/*
 * Lists the states a network can report. Unknown is -1, Offline is 0 and Online is 1, and the
 * later members count on from there, so Resetting is 2 and NetOverload is 13. Only the first three
 * numbers are written out, so inserting a member shifts every number after it, and any stored or
 * compared number would then mean a different state.
 */
namespace Syraren.Applications.ClearView.Model.Networks
{
    public enum NetworkState
    {
        Unknown = -1,
        Offline = 0,
        Online = 1,
        Resetting,
        Sending,
        NoNetController,
        ChangingNetController,
        NoPort,
        OnlineNoTest,
        /// <summary>
        /// Status to indicate if driver is post in the Bootloader. 
        /// </summary>
        FlashMode,
        /// <summary>
        /// Status to indicate is IP Driver has its Network Controller disabled.
        /// </summary>
        StopNetConfig,
        /// <summary>
        /// Status to indicate if the IP Driver's baud rate is set to an unsupported value.
        /// </summary>
        BaudUnsupported,
        /// <summary>
        /// Status to indicate if Driver's Baud rate is changing.
        /// </summary>
        BaudChanging,
        /// <summary>
        /// Status to indicate if primary driver is online and is a Runtime or MCLAN event has occured.
        /// </summary>
        DriverOnline,
        /// <summary>
        /// Status to indicate if the current MCLAN is overloaded.
        /// </summary>
        NetOverload,
        ConnectedToMotor,
        Incommunication,
        MultipleDevices,
        Testing,
        TrialMode,
        WarningTestingFailed,
    }
}
