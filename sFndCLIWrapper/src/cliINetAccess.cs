/*
 * Declares raw character access to the link: entering and leaving bypass and serial modes,
 * starting the boot loader, and sending or polling bytes.
 */
namespace sFndCLIWrapper
{
    public interface cliINetAccess
    {
        cliCNErrCode StartBootLoader();
        cliCNErrCode EnterBypassMode();
        cliCNErrCode ExitBypassMode();
        cliCNErrCode SendChar(byte theChar);
        cliCNErrCode SendChars(byte[] data);
        byte GetChar();
        int GetCharAvailable();
        bool SendCharAvailable();
        cliCNErrCode EnterSerialMode(int bitSpeed, int format);
        cliCNErrCode ExitSerialMode();
    }
}
