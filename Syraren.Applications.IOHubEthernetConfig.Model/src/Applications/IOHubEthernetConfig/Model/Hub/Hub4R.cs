/*
 * Describes the four-motor variant, which extends Hub2R's two-motor layout to four motor blocks in
 * assembly 104.
 */
using System.Collections.Generic;
using Syraren.Applications.IOHubEthernetConfig.Model.EIP;
using Syraren.Applications.IOHubEthernetConfig.Model.Protocol;
using Syraren.Applications.IOHubEthernetConfig.Model.Threading;
using Syraren.IoHub.EthernetComms.EIP;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Hub
{
    public class Hub4R : Hub2R
    {
        public Hub4R(string ipAddress, ushort port, IAsyncTaskRunner taskRunner, int rpi = 200)
            : base (ipAddress, port, taskRunner, rpi)
        {
            // Replaces the Assembly2R value set by the Hub2R constructor. A subclass that assigns
            // its own assembly overwrites this one in turn.
            Assembly = Assembly4R;
        }

        /// <summary>
        /// The offsets keep Hub2R's step of 44, so the first two entries match Assembly 2-R.
        /// </summary>
        private static readonly EipAssembly Assembly4R = new EipAssembly(
            "Assembly 4-R",
            104,
            new List<EipMotorAssemblyTab>()
            {
                new EipMotorAssemblyTab(SectionNames.Motor0, 0), 
                new EipMotorAssemblyTab(SectionNames.Motor1, 44), 
                new EipMotorAssemblyTab(SectionNames.Motor2, 88), 
                new EipMotorAssemblyTab(SectionNames.Motor3, 132), 
            });
    }
}
