/*
 * Capture modes; StartDataAcquisition passes the chosen value to the node as its int.
 */
namespace DataAcquisition
{
    public enum AcqMode
    {
        SingleChannel = 3,
        DualChannel = 4,
        SingleChannelOversampled = 5,
    }
}
