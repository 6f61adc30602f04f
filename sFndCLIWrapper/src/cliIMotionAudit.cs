/*
 * Declares a motion audit tied to one node. The caller picks a test point with its full scale and
 * filter time constant, then calls Refresh to take one audit, after which Results holds the latest
 * figures for that point. Select the point before Refreshing, because the results always describe
 * the currently selected point. Node leads back to the node that owns the audit.
 */
using System;

namespace sFndCLIWrapper
{
    /// <summary>
    /// Keys to check audit measurement data.
    /// </summary>
    public interface cliIMotionAudit : IDisposable
    {
        #region enums
        /// <summary>
        /// Constants for logical test points on the velocity control loop.
        /// </summary>
        public enum _testPoints
        {
            /// <summary>
            /// The codes are sparse and start at 6, so 0, the default value of this enum, is not a
            /// named test point; always pass one of these members explicitly.
            /// </summary>
            MON_POS_TRK = 0x6,
            MON_TRQ_MEAS = 0x7,
            MON_TRQ_CMD = 0x8,
        };
        #endregion

        #region Methods
        /// <summary>
        /// Takes a single audit and updates the results structure.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Selects the logical test point, full scale value (user units) and Filter TC (msec) for the audit.
        /// </summary>
        /// <param name="testPoint">Logical test point to audit.</param>
        /// <param name="fullScale">Value of full scale units.</param>
        /// <param name="filterTCmsec">Filter time constant in milliseconds.</param>
        void SelectTestPoint(cliIMotionAudit._testPoints testPoint, double fullScale, double filterTCmsec);
        #endregion

        #region Properties

        /// <summary>
        /// Returns the structure that contains the most recent audit results for the selected test point.
        /// </summary>
        cliAuditData Results { get; }

        /// <summary>
        /// The cliINode object associated with this audit object.
        /// </summary>
        cliINode Node { get; }
        #endregion
    }
}
