/*
 * Declares a communication port that owns a table of nodes: read NodeCount, then fetch each node
 * with Nodes(index). OpenState reports progress through the open sequence, and WaitForOnline
 * blocks for up to timeoutMsec, returning false if the port is still not online, so node access
 * belongs after a true result. A cold restart resets node registers, while a warm restart keeps
 * them. NodeStop takes an int, so a cliNodeStopCodes member must be cast, for example
 * (int)cliNodeStopCodes.STOP_TYPE_RAMP, which is 1. NetNumber is a get and set overload pair, and
 * RunCommand sends an encoded byte list and returns the reply bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace sFndCLIWrapper
{
    /// <summary>
    /// This interface maps to the CLI cliIPort object. A cliIPort object maintains a connection to a communication port, for example a TTL COM port, a RS485 line driver, or a network port.
    /// </summary>
    public interface cliIPort : IDisposable
    {
        #region Methods
        /// <summary>
        /// This method returns a node object from the node table(array).
        /// </summary>
        /// <param name="index">
        /// Index of node to get.
        /// </param>
        /// <returns>
        /// cliINode node object.
        /// </returns>
        public cliINode Nodes(int index);

        /// <summary>
        /// This method returns the number of nodes on a port.
        /// </summary>
        /// <returns>
        /// count (number of nodes on a port)
        /// </returns>
        public ushort NodeCount();
        
        /// <summary>
	/// This method resets and completely restarts a port. All nodes' local registers are restored to their default values.
        /// </summary>
        public void RestartCold();

        /// <summary>
        /// This method resets and restarts the port without resetting the cliINode register set.
        /// </summary>
        public void RestartWarm();

        /// <summary>
        /// This method returns the state of port.
        /// </summary>
        /// <returns>
        /// cliPortOpenStates
        /// </returns>
        public cliPortOpenStates OpenState();

        /// <summary>
        /// This method waits for the port to go online.
        /// </summary>
        /// <param name="timeoutMsec">
        /// Number of milliseconds to wait.
        /// </param>
        /// <returns>
        /// If true, the port has gone online. If false, the timeout period has expired,
        /// and port has not yet gone online.
        /// </returns>
        bool WaitForOnline(int timeoutMsec);

        /// <summary>
        /// This method saves the communications API's trace buffer to disk.
        /// </summary>
        /// <param name="filePath">
        /// Path and filename to hold trace buffer.
        /// </param>
        public void CommandTraceSave(string filePath);

        /// <summary>
        /// This method saves the command hub API's trace buffer to disk.
        /// </summary>
        /// <param name="filePath">
        /// Path and filename to hold trace buffer.
        /// </param>
        public void CommandHubSave(string filePath);

        /// <summary>
        /// This method sends the command to the ClearPath node(s) to put them in Stop mode for the specified type.
        /// </summary>
        /// <param name="stopType">
        /// See "cliNodeStopCodes" for actual values and what they mean.
        /// </param>
        public void NodeStop(int stopType);
        
        /// <summary>
        /// This method sets the port's network number.
        /// </summary>
        /// <param name="index">
        /// The new network number for a port.
        /// </param>
        void NetNumber(ushort index);

        /// <summary>
        /// This method returns the port's network number.
        /// </summary>
        /// <returns>
        /// ushort
        /// </returns>
        ushort NetNumber();

        /// <summary>
        /// This method returns the port's network socket proxy settings.
        /// </summary>
        /// <returns>
        /// cliNodeNetSource
        /// </returns>
        cliNodeNetSource GetNetworkSource();

        /// <summary>
        /// Runs device specific encoded command.
        /// </summary>
        /// <param name="command">
        /// Encoded command.
        /// </param>
        /// <returns>
        /// Returns reply.
        /// </returns>
        List<byte> RunCommand(List<byte> command);
        #endregion

        #region Properties
        /// <summary>
        /// GrpShutdown and BrakeControl belong to the port rather than to a node, so any node
        /// reaches them through its Port property and they cover the whole port rather than one
        /// node.
        /// </summary>
        cliIGrpShutdown GrpShutdown { get; }
        /// <summary>
        /// Adv exposes the advanced port controls: triggering moves by group number, reading
        /// network changes one at a time through a ref argument, switching background polling on or
        /// off, and the port attention object.
        /// </summary>
        cliIBrakeControl BrakeControl { get; }
        
        /// <summary>
        /// A cliIPortAdv object that is associated with a cliIPort object.
        /// </summary>
        cliIPortAdv Adv { get; }
        #endregion
    }
    //---------------------------------------------------------------------------
}
