/*
 * The mode numbers handed with CommandKey.CK_IPHUB_KEEPALIVE to a node's command factory, one per
 * I/O hub service action of the hub monitor window. 0 is the factory's default mode, so the ids
 * start at 1.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Command ids of the I/O hub keep-alive service command.
    /// </summary>
    public static class CommandIds
    {
        public const long IPHUB_KEEPALIVE_RESET_ISR_INFO = 1;
        public const long IPHUB_KEEPALIVE_FORCE_DRIVES_OFFLINE = 2;
        public const long IPHUB_KEEPALIVE_ENABLE_TEST_MODE = 3;
        public const long IPHUB_KEEPALIVE_SABOTAGE_MODIFY_RX = 4;
        public const long IPHUB_KEEPALIVE_SABOTAGE_MODIFY_TX = 5;
        public const long IPHUB_KEEPALIVE_SABOTAGE_DROP_RX = 6;
        public const long IPHUB_KEEPALIVE_SABOTAGE_DROP_TX = 7;
    }
}
