/*
 * Declares disposable motion auditing for one node: select a test point with full scale and filter
 * time, refresh, and read results.
 */
using System;

namespace sFndCLIWrapper
{
    public interface cliIMotionAudit : System.IDisposable
    {
        enum _testPoints
        {
            MON_POS_TRK = 6,
            MON_TRQ_MEAS = 7,
            MON_TRQ_CMD = 8
        };

        cliAuditData Results { get; }
        cliINode Node { get; }

        void Refresh();
        void SelectTestPoint(_testPoints testPoint, double fullScale, double filterTCmsec);
    }
}
