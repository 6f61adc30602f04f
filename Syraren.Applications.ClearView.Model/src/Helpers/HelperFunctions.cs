/*
 * Collects unrelated static utilities for the model layer. They format device uptime counters as
 * day and year text, list the application's own loaded assemblies with their versions, log a
 * failed command to the message window, and decide whether a node supports IP sync. The IP sync
 * check chains three methods: HasIpSyncHardware asks GetIpSyncMinHwRev for the minimum revision
 * implied by the part number and features. HwRevStringToCode then turns that minimum and the
 * node's HardwareVersion into integers it can compare. None of the methods keep state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.Logging;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Helpers
{
    public static class HelperFunctions
    {
        #region Time Format Functions
        /// <summary>
        /// Formats the a timestamp to HH:mm:ss.f if it's under a year, and yy*dd:HH
        /// </summary>
        /// <param name="timeStamp">Time stamp in 0.1 of seconds</param>
        /// <returns>Formatted Timestamp</returns>
        public static string FormatTimeStamp(double timeStamp, bool timeIsHours = false)
        {

            // A negative input is shifted up by 2^31, so -10 becomes 2147483638 before conversion;
            // this happens in hours mode as well.
            if (timeStamp < 0)
            {
                // Offset by 2^31
                uint offsetFactor = 1u << 31;
                timeStamp = timeStamp + offsetFactor;
            }

            TimeSpan time;
            if (timeIsHours)
            {
                time = TimeSpan.FromHours(timeStamp);
            }
            else
            {
                // The old time is in 0.1s ticks so this TimeSpan conversion does the conversion
                time = TimeSpan.FromMilliseconds(timeStamp * 100);            
            }
            // The hh field holds only the hours within a day (0 to 23), while whole days are
            // printed separately below. For example 36005 tenths is 3,600,500 ms and prints as 0d
            // 01:00:00.5.
            string sTime = time.ToString(@"hh\:mm\:ss\.f", CultureInfo.CurrentCulture);
            // Are we larger than 1 year
            if (time.TotalDays < 365) // less than 1 year
            {
                return $"{time.Days}d {sTime}";
            }
            else // 1 year or longer
            {
                // Years are counted as 365 days with no leap days, so 400 days prints as 1y 35d
                // followed by the time of day.
                int years = time.Days / 365;
                int days = time.Days % 365;
                return $"{years}y {days}d {sTime}";
            }
        }
        /// <summary>
        /// Formats the a timestamp to HH:mm:ss.f if it's under a year, and yy*dd:HH
        /// </summary>
        /// <param name="timeStamp">Time stamp in seconds</param>
        /// <returns>Formatted Timestamp</returns>
        public static string FormatHubTimeStamp(double timeStamp)
        {
            // The HUB USB device stick increments time in units of seconds so no conversion required.
            TimeSpan time = TimeSpan.FromSeconds(timeStamp);
            // Same layout as FormatTimeStamp but with whole seconds, no tenths and no handling of
            // negative input; 90061 seconds prints as 1d 01:01:01.
            string sTime = time.ToString(@"hh\:mm\:ss", CultureInfo.CurrentCulture);

            // Are we larger than 1 year
            if (time.TotalDays < 365) // less than 1 year
            {
                return $"{time.Days}d {sTime}";
            }
            int years = time.Days / 365;
            int days = time.Days % 365;
            return $"{years}y {days}d {sTime}";

        }
        #endregion

        #region Misc Functions
        /// <summary>
        /// Gets the software information.
        /// </summary>
        /// <returns>IList&lt;System.ValueTuple&lt;System.String, System.String&gt;&gt;.</returns>
        public static IList<(string name, string version)> GetSoftwareInformation()
        {
            // Keeps only assemblies whose name starts with the prefix tested below or contains
            // CLRWrapper, ignoring case; assemblies without a name or version are skipped.
            List<(string name, string version)> assemblyList = new List<(string name, string version)>();
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly currentAssembly in assemblies)
            {
                AssemblyName assemblyName = currentAssembly.GetName();
                string name = assemblyName.Name;
                Version version = assemblyName.Version;
                if (name == null || version == null!)
                {
                    continue;
                }
                
                if (name.StartsWith("Syraren", StringComparison.InvariantCultureIgnoreCase)
                    || name.Contains("CLRWrapper", StringComparison.InvariantCultureIgnoreCase))
                {
                    assemblyList.Add((name ?? "", version.ToString()));
                }
            }

            // Tuples compare by name first and by version string second, so versions are ordered
            // as text rather than numerically.
            assemblyList.Sort();

            return assemblyList;
        }
        #endregion //Misc Functions


        #region Custom Error and Message Box Functions

        public static void RaiseCommandFailedError(string message = "")
        {
            // Never throws: the text is wrapped in an InvalidOperationException and handed to
            // MessageWindowLogger.LogMessage(Exception), which records it with the source App.
            MessageWindowLogger.LogMessage(new InvalidOperationException("ClearView Err: Command failed to send. " + message));
        }


        #endregion Custom Error and Message Box Functions
        
        /// <summary>
        /// Determines whether the node has IP sync hardware.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="nodeId">The optional node identifier, defaults to the node.NodeID if not provided.</param>
        /// <returns><c>true</c> if the node has ip sync hardware; otherwise, <c>false</c>.</returns>
        public static bool HasIpSyncHardware(INode node, cliNodeIds? nodeId = null)
        {
            // nodeId replaces node.NodeID only for the IP node check; the revision lookups always
            // read the node itself.
            if (nodeId == null)
            {
                nodeId = node.NodeID;
            }

            if (nodeId != cliNodeIds.NODEID_IP)
            {
                return false;
            }

            string minHwRevision = GetIpSyncMinHwRev(node);

            node.TryGetParam( ParameterKeys.HardwareRevision, out IParameter<string>? nodeHwRevision);

            int minHwRevisionAsInt = HwRevStringToCode(minHwRevision);
            int hwRevisionAsInt = HwRevStringToCode(nodeHwRevision?.Value);
            // A code of 0 means unknown. Null, digit-less or unparsable text, a number above 255,
            // more than two letters and A0 itself all encode as 0, and any of them makes the
            // answer false. Example: a minimum of M1 is 3073 and a node at N3 is 3331, so that
            // node qualifies.
            if (minHwRevisionAsInt == 0 || hwRevisionAsInt == 0)
            {
                return false;
            }

            return hwRevisionAsInt >= minHwRevisionAsInt;
        }

        /// <summary>
        /// Gets the Ip sync minimum hw revision a given motor must have to be compatible with Ip sync. Note that this is mostly relevant for ACG and sealed drives, as EDs don't have this restriction.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>System.String.</returns>
        public static string? GetIpSyncMinHwRev(INode node)
        {
            // Returns null when the model number is missing or, for sealed and ED models, when the
            // PWBA feature field is absent; HasIpSyncHardware then answers false. ACG models need
            // V1 whatever their features.
            string? minHwRevision = null;
            if (node.TryGetParam( ParameterKeys.PartNumber, out IParameter<string>? customerModelNum)
                && customerModelNum.Value != null)
            {
                string[] splitCustNum = customerModelNum.Value.Split('-');
                // ACG
                if (PartNumberParser.IsACG(splitCustNum))
                {
                    minHwRevision = "V1";
                }
                // Sealed
                else if (PartNumberParser.IsSealed(splitCustNum))
                {
                    if (node.TryGetField(ParameterKeys.TestPointIo, "PWBA", out IParamField? featuresPwba))
                    {
                        // With PWBA equal to 1 the minimum is L1 (code 2817); any other value
                        // gives M1 (code 3073).
                        minHwRevision = featuresPwba.Value == 1 ? "L1" : "M1";
                    }
                }
                // ED
                else
                {
                    if (node.TryGetField(ParameterKeys.TestPointIo, "PWBA", out IParamField? featuresPwba))
                    {
                        // With PWBA equal to 1 the minimum is AD1 (code 7425); any other value
                        // gives AC1 (code 7169).
                        minHwRevision = featuresPwba.Value == 1 ? "AD1" : "AC1";
                    }
                }
            }

            return minHwRevision;
        }

        /// <summary>
        /// Converts a string HW Rev to a numeric value that can be compared. [0xffff max == Z255]
        /// </summary>
        /// <param name="hwRevStr">The hw revision.</param>
        /// <returns>System.Int32.</returns>
        public static int HwRevStringToCode(string? hwRevStr)
        {
            string revAlpha = "A";
            string revNumStr = "0";

            // Scans for the first digit: everything before it is the letter part and the rest is
            // the number. With no digit the defaults stay, giving A and 0; a leading digit leaves
            // an empty letter part, which also yields 0.
            for (int revNumPos = 0; hwRevStr?.Length > revNumPos; revNumPos++)
            {
                // Look for where the string first turns from alpha to number
                if (char.IsDigit(hwRevStr[revNumPos]))
                {
                    revAlpha = hwRevStr.Substring(0, revNumPos);
                    revNumStr = hwRevStr.Substring(revNumPos);
                    break;
                }
            }

            if (!int.TryParse(revNumStr, out int revNum) || revNum > 255)
            {
                return 0;
            }

            int retVal;
            // One letter maps A to Z onto 0 to 25, and two letters start at 26, so AA follows Z.
            // The letter code is shifted left 8 bits and the number fills the low byte, so letters
            // decide the order and the number breaks ties: V1 is 21*256+1 = 5377 and AD1 is
            // (3+26)*256+1 = 7425.
            switch (revAlpha.Length)
            {
                case 1:
                    retVal = revAlpha[0] - 'A';
                    break;
                case 2:
                    // Get the LS character
                    retVal = revAlpha[1] - 'A';
                    // Combine it with the MS character
                    retVal += (revAlpha[0] - 'A' + 1) * 26;
                    break;
                default:
                    return 0;
            }

            // Combine the string alpha rev with the number
            return (retVal << 8) | revNum;
        }

        /// <summary>
        /// Advanced tuning allows editing of motion profile params and binary file save/load
        /// rather than just the simplified performance tuning.
        /// These features are currently only enabled on clearpath SDSK family.
        /// Later we may want to have a per node flag or actual list of
        /// which products should be enabled, but doing it just by feature enabled right
        ///  now is fine.
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="nodeType"></param>
        /// <returns></returns>
        /// <remarks>The multisync actually looks correct by this logic - varibale energy is just equivalent to hub group no motion in the api.</remarks>
        public static bool IsAdvanced(cliNodeIds nodeId, cliIInfo._nodeTypes nodeType)
        {
            // True for every node that is not the I/O hub, and for the hub only when its node type
            // is the advanced ClearPath-SC type.
            return nodeId != cliNodeIds.NODEID_IP_HUB || nodeType == cliIInfo._nodeTypes.CLEARPATH_SC_ADV;
        }
    }
}
