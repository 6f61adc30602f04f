/*
 * Describes the two-motor hub variant. It passes the connection settings to HubBase and selects a
 * fixed EIP assembly, number 106, whose two motor blocks start at offsets 0 and 44.
 */
using System.Collections.Generic;
using Syraren.Applications.IOHubEthernetConfig.Model.EIP;
using Syraren.Applications.IOHubEthernetConfig.Model.Protocol;
using Syraren.Applications.IOHubEthernetConfig.Model.Threading;
using Syraren.IoHub.EthernetComms.EIP;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Hub
{
    public class Hub2R : HubBase
    {
        /// <summary>
        /// Arguments reach HubBase with rpi moved ahead of taskRunner. Assembly stays unset until
        /// this body runs.
        /// </summary>
        public Hub2R(string ipAddress, ushort port, IAsyncTaskRunner taskRunner, int rpi = 200)
            : base (ipAddress, port, rpi, taskRunner)
        {
            Assembly = Assembly2R;
        }

        public override EipAssembly Assembly { get; protected set; }

        private static readonly EipAssembly Assembly2R = new EipAssembly(
            "Assembly 2-R",
            106,
            new List<EipMotorAssemblyTab>()
            {
                new EipMotorAssemblyTab(SectionNames.Motor0, 0), 
                new EipMotorAssemblyTab(SectionNames.Motor1, 44), 
            });
    }
}
