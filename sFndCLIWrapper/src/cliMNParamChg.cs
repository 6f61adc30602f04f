/*
 * Copies a native parameter change record: a double at byte 0, then the node, net and parameter
 * number at bytes 8, 12 and 16.
 */
using System;
using sFnd;
namespace sFndCLIWrapper
{
  public class cliMNParamChg
  {
    double m_newValue;
    uint m_node;
    uint m_net;
    uint m_paramNum;
    public unsafe cliMNParamChg(_mnParamChg* chgItem)
    {
      m_newValue = *(double*)chgItem;
      // Each int is reread as uint, so -1 becomes 4294967295.
      m_node = (uint)(*(int*)((IntPtr)chgItem + 8));
      m_net = (uint)(*(int*)((IntPtr)chgItem + 12));
      m_paramNum = (uint)(*(int*)((IntPtr)chgItem + 16));
    }
  }
}
