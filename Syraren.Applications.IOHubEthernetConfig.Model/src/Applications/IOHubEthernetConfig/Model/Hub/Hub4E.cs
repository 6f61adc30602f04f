/*
 * Describes the serial four-motor variant. It reuses Hub4R's construction and swaps in assembly
 * 102, whose motor blocks sit 44 apart but start at 36 rather than 0.
 */
using System.Collections.Generic;
using Syraren.Applications.IOHubEthernetConfig.Model.EIP;
using Syraren.Applications.IOHubEthernetConfig.Model.Protocol;
using Syraren.Applications.IOHubEthernetConfig.Model.Threading;
using Syraren.IoHub.EthernetComms.EIP;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Hub
{
    public class Hub4E : Hub4R
    {
        /// <summary>
        /// The constructor chain sets Assembly three times: to Assembly2R, then Assembly4R, then
        /// AssemblySerial4E. Only this last assignment remains.
        /// </summary>
        public Hub4E(string ipAddress, ushort port, IAsyncTaskRunner taskRunner, int rpi = 200)
            : base (ipAddress, port, taskRunner, rpi)
        {
            Assembly = AssemblySerial4E;
        }

        private static readonly EipAssembly AssemblySerial4E = new EipAssembly(
            "Assembly 4-E (Serial)",
            102,
            new List<EipMotorAssemblyTab>()
            {
                new EipMotorAssemblyTab(SectionNames.Motor0, 36),
                new EipMotorAssemblyTab(SectionNames.Motor1, 80),
                new EipMotorAssemblyTab(SectionNames.Motor2, 124),
                new EipMotorAssemblyTab(SectionNames.Motor3, 168),
            });
    }
}
