using System;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;

namespace sFndCLIWrapper
{
    /// <summary>
    /// cliISystemManager is the representation of the SysManager singleton object
    /// </summary>
    public interface cliISystemManager : IDisposable
    {
        /// <summary>
        /// This method locates Net Hub ports on the system and puts the serial path for each located port
        /// in to the supplied list of strings. Currently only usable with Linux and macOS systems.
        /// </summary>
        /// <param name="comHubPorts">List of strings where found net hub port serial paths are put.</param>
        void FindComHubPorts(List<string> comHubPorts);
        
        /// <summary>
        /// This method makes the specified port number look like a ClearPath Hub (ComHub).
        /// Used with buffered network communications. Supplies transmit buffer management and a
        ///fixed transmission rate matched to the end of network transmission.
        /// </summary>
        /// <param name="netNumber">Hub's network number (address)</param>
        /// <param name="portPath">Path of the port</param>
        /// <param name="portRate">Baud rate of the port</param>
        void ComPortHub(uint netNumber, string portPath, cliNetworkRates portRate);

        /// <summary>
        /// This method makes the specified port number look like a ClearPath Hub (ComHub).
        /// Used with buffered network communications. Supplies transmit buffer management and a
        /// fixed transmission rate matching to the end of network transmission. Hub port serial 
        /// communications must have been setup prior to using this method.
        /// </summary>
        /// <param name="netNumber">Hub's network number (address).</param>
        /// <param name="portNumber">Port number to make a ComHub.</param>
        /// <param name="portRate">Baud rate of the port.</param>
        void ComPortHub(uint netNumber, int portNumber, cliNetworkRates portRate);
        
        /// <summary>
        /// This method defines a serial port's parameters using information from the Windows 
        /// Device Diagnostics. Can be used as a way to return the state of Device Diagnostics Dialog.
        /// </summary>
        /// <param name="netNumber">
        /// Network address to port being defined.
        /// </param>
        /// <returns>
        /// Configured port's internal structure.
        /// </returns>
        unsafe _portSpec* PortSetup(uint netNumber);
        
        /// <summary>
        /// This method takes port setup information and update the array of port setups in the SysManager singleton object.
        /// </summary>
        /// <param name="netNumber">
        /// Network address to port being defined.
        /// </param>
        /// <param name="portRate">
        /// Baud rate of the port.
        /// </param>
        void ChangeLinkSpeed(uint netNumber, cliNetworkRates portRate);
        
        /// <summary>
        /// This method opens the communications ports for any communication ports that have been defined.
        /// </summary>
        /// <param name="portCount">
        /// 1..n count of ports to open or 0 to open number of ports in the defined list.
        /// </param>
        void PortsOpen(int portCount);

        /// <summary>
        /// This method opens the communications ports for any communication ports that have been defined.
        /// </summary>
        /// <param name="portCount">
        /// 1..n count of ports to open or 0 to open number of ports in the defined list.
        /// </param>
        void PortsOpen(uint portCount);

        /// <summary>
        /// Closes the communication ports. This method flushes any remaining bytes to the ports before closing them.
        /// Digital and analog node outputs remains unchanged.
        /// </summary>
        void PortsClose();

        /// <summary>
        /// This method resets and completely restarts communication ports. Node's local registers are restored to their default values.
        /// </summary>
        void RestartCold();

        /// <summary>
        /// This method resets and restarts the communication ports without resetting the cliINode register set.
        /// </summary>
        void RestartWarm();

        /// <summary>
        /// The internal steady time clock on the PC is used. The value returned is in milliseconds.
        /// Microsoft steady_clock is used to support time management utilities in applications.
        /// Because of this dependence, TimeStamp* is only valid after SysManager instance has been created.
        /// </summary>
        /// <returns>
        /// Time in milliseconds as a double precision floating point number.
        /// </returns>
        double TimeStampMsec();

        /// <summary>
        /// The value returned is in milliseconds. The time is converted to a fixed point string to minimize 
        /// time needed to convert it to other human readable formats.
        /// Because of this dependence, TimeStamp* is only valid after SysManager instance has been created.
        /// </summary>
        /// <returns>
        /// Time in milliseconds as a string.
        /// </returns>
        string TimeStampMsecStr();

        /// <summary>
        /// Performs a steady clock delay of the thread of execution.
        /// </summary>
        /// <param name="msec">
        /// Number of milliseconds to wait.
        /// </param>
        void Delay(uint msec);
        
        /// <summary>
        /// The collection of ClearPath cliIPort objects that have been reported by the system.
        /// Nodes are still placed on the port, but have network access problems because 
        /// their port setup is inaccurate.
        /// </summary>
        /// <param name="index">
        /// Index of port object to retrieve.
        /// </param>
        /// <returns>
        /// returns cliPort object.
        /// </returns>
        cliIPort Ports(int index);

        /// <summary>
        /// The collection of ClearPath cliINodes objects that have been reported by each communication port.
        /// Nodes are still placed on the port, but have network access problems because 
        /// their port setup is inaccurate.
        /// </summary>
        /// <param name="theMultiAddr">
        /// Number of node to retrieve.
        /// </param>
        /// <returns>
        /// cliINode object.
        /// </returns>
        cliINode NodeGet(ushort theMultiAddr);

        /// <summary>
        /// Tells if the SysManager loaded user settings xml file.
        /// </summary>
        /// <returns>
        /// Return True if the SysManager loaded user settings xml file.
        /// Return False if the SysManager did not load the user settings xml file.
        /// </returns>
        bool UserSettingsXmlLoaded();

        /// <summary>
        /// This method registers notification callback for parameter change.
        /// </summary>
        /// <param name="theNewHandler">
        /// New handler to be called with parameter change information.
        /// </param>
        void ParamChangedHandler(cliParamChangedCallback theNewHandler);

        /// <summary>
        /// This method registers notification callback for network change.
        /// </summary>
        /// <param name="handler">
        /// Handler to be called when acknowledgement/network device change.
        /// </param>
        void NetworkChangedHandler(cliNetworkChangedCallback handler);

        /// <summary>
        /// This method registers notification callback for cache invalidation.
        /// </summary>
        /// <param name="handler">
        /// Handler to be called when cache invalidation/network device change.
        /// </param>
        void InvalidateCacheHandler(cliInvalidateCacheCallback handler);
    }
    //-------------------------------------------------------------------------
}
