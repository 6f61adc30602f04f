/*
 * Declares disposable advanced torque limits: positive and negative torque with relax time
 * constants, and foldback start control for each direction.
 */
using System;

namespace sFndCLIWrapper
{
    public interface cliILimitsAdv : System.IDisposable
    {
        cliIValue<double> PositiveTrq { get; }
        cliIValue<double> PositiveRelaxTCmsec { get; }
        cliIValue<double> NegativeTrq { get; }
        cliIValue<double> NegativeRelaxTCmsec { get; }
        cliINode Node { get; }
        /// <summary>
        /// Each foldback has a no-argument query and a bool overload that sets it.
        /// </summary>
        bool StartPosFoldback();
        void StartPosFoldback(bool engage);
        bool StartNegFoldback();
        void StartNegFoldback(bool engage);
    }
}
