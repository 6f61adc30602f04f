/*
 * Declares the node interface and its helpers. A node offers same-named get and set overloads for
 * acceleration, velocity and torque units and for the enable request. Its alert log, reset and
 * restore calls return a cliCNErrCode. It also exposes section objects for its port, info, motion,
 * status, limits, outputs and setup. cliINodeEx and cliINodeAdv each lead back to the owning node
 * through Node, and cliINodeAdv also reaches the attention and motion audit objects. To walk the
 * whole alert log, call AlertLogGet once with restart true, then with false, and stop when
 * pEntryExists comes back false.
 */
using System;

namespace sFndCLIWrapper
{
    /// <summary>
    /// This interface maps to the CLI node object. A Node object is the programming interface to ClearPath-MC, ClearPath-SC or iPower Motors.
    /// </summary>
    public interface cliINode : IDisposable
    {
        #region Methods
        /// <summary>
        /// Gets the acceleration units of a node.
        /// </summary>
        /// <returns>
        /// Current setting of a cliINode object.
        /// </returns>
        cliNodeAccelerationUnits AccUnit();
        
        /// <summary>
        /// Sets the acceleration units of a cliINode object
        /// </summary>
        /// <param name="newUnits">
        /// New sets of acceleration units.
        /// </param>
        void AccUnit(cliNodeAccelerationUnits newUnits);
       
        /// <summary>
        /// Gets the velocity units of a cliINode object.
        /// </summary>
        /// <returns>
        /// Current setting of a cliINode object.
        /// </returns>
        cliNodeVelocityUnits VelUnit();

        /// <summary>
        /// Sets the velocity units of a cliINode object.
        /// </summary>
        /// <param name="newUnits">
        /// New sets of velocity units
        /// </param>
        void VelUnit(cliNodeVelocityUnits newUnits);
       
        /// <summary>
        /// Gets the torque units of a cliINode object.
        /// </summary>
        /// <returns>
        /// Current torque units setting of a cliINode object
        /// </returns>
        cliNodeTorqueUnits TrqUnit();

        /// <summary>
        /// Sets the torque units of a cliINode object.
        /// </summary>
        /// <param name="newUnits">
        /// New torque units of a cliINode object.
        /// </param>
        void TrqUnit(cliNodeTorqueUnits newUnits);
      
        /// <summary>
        /// Gets information about a cliINode (node) object.
        /// </summary>
        /// <returns>
        /// cliINodeAccessInfo interface.
        /// </returns>
        cliINodeAccessInfo GetNodeAccessInfo();

        /// <summary>
        /// Gets a cliINode (node) object's current enable requested state.
        /// </summary>
        /// <returns>
        /// Current enable requested state of a cliINode object.
        /// </returns>
        bool EnableReq();

        /// <summary>
        /// Sets a cliINode (node) object's current enable requested state.
        /// </summary>
        /// <param name="newState">
        /// New enable requested state.
        /// </param>
        void EnableReq(bool newState);
        
        /// <summary>
        /// Fetches the alert log from a cliINode object.
        /// </summary>
        /// <param name="restart">
        /// If set to true, sets the search for alert log entries back to the beginning.
        /// </param>
        /// <param name="pEntryExists">
        /// If set to true, indicates that a valid alert log entry has been returned by the node.
        /// </param>
        /// <param name="timestamp">
        /// Time stamp as measured by a cliINode's clock (1 ms resolution, uint32.
        /// </param>
        /// <param name="reason">
        /// The alert log register for the node. See table 13 in the data sheet for the bit definitions.
        /// </param>
        /// <returns>
        /// cliCNErrCode
        /// </returns>
        cliCNErrCode AlertLogGet(bool restart, ref bool pEntryExists, ref uint timestamp, ref int reason);

        /// <summary>
        /// Clears a cliINode object's alert log.
        /// </summary>
        /// <returns>
        /// cliCNErrCode
        /// </returns>
        cliCNErrCode AlertLogClear();

        /// <summary>
        /// Resets the node.
        /// </summary>
        /// <returns>
        /// cliCNErrCode
        /// </returns>
        cliCNErrCode ResetNode();

        /// <summary>
        /// Gets a chunk of the application structure. A chunk is 32-bit unsigned int. The parameter "chunk" contains 32 bits.
        /// </summary>
        /// <param name="getT2O">
        /// If true, gets data from the target.
        /// </param>
        /// <param name="prep">
        /// If true, prepares the node for a structure get.
        /// </param>
        /// <param name="chunk">
        /// 32 bits
        /// </param>
        /// <returns>
        /// See data sheet.
        /// </returns>
        byte[] AsmGet(bool getT2O, bool prep, uint chunk);

        /// <summary>
        /// Like AlertLogClear and ResetNode, both restores report their outcome through the
        /// returned cliCNErrCode, so a caller that discards it cannot tell whether the node was
        /// restored.
        /// </summary>
        cliCNErrCode RestoreFactoryDefaults();
        cliCNErrCode RestoreTuningDefaults();
        #endregion
        #region Properties
        /// <summary>
        /// Port is the port this node was found on; Port.Nodes and Port.NodeCount reach its sibling
        /// nodes, and Port.NodeStop is a port-level call rather than one aimed at this node alone.
        /// </summary>
        cliIPort Port { get; }
        cliIInfo Info { get; }
        cliIMotion Motion { get; }
        /// <summary>
        /// Status, Outs and Setup each expose a Node property of their own, so code handed only one
        /// section can still get back to this node and its unit settings.
        /// </summary>
        cliIStatus Status { get; }
        cliILimits Limits { get; }
        cliIOuts Outs { get; }
        cliISetup Setup { get; }
        /// <summary>
        /// Adv leads to Attn and MotionAudit; an audit taken through MotionAudit needs
        /// SelectTestPoint before Refresh to give results for a chosen point.
        /// </summary>
        cliINodeEx Ex { get; }
        cliINodeAdv Adv { get; }
        #endregion

    }
    //---------------------------------------------------------------------------

    /// <summary>
    /// A single ClearPath node that has been retrieved from the port list on a port.
    /// </summary>
    public interface cliINodeEx : IDisposable
    {
        /// <summary>
        /// The cliINode interface associated with this interface .
        /// </summary>
        cliINode Node { get; }
    }
    //---------------------------------------------------------------------------

    /// <summary>
    /// This interface stores information about software and CPU hardware versions and capabilities for a cliINode object.
    /// </summary>
    public interface cliINodeAccessInfo
    {
        /// <summary>
        /// These are typed only as System.Enum, so the concrete enum type is not fixed by this
        /// declaration; check it, for example with an is pattern, before casting it or comparing it
        /// with a specific enum member.
        /// </summary>
        System.Enum AppAccess { get; }
        System.Enum DiagAccess { get; }
        System.Enum NetSource { get; }
    }
    //---------------------------------------------------------------------------
    
    /// <summary>
    /// This interface stores information about a cliINode object's advanced settings, such as statistical data and other measurements.
    /// </summary>
    public interface cliINodeAdv : IDisposable
    {
       
        /// <summary>
        /// The cliIAttnNode interface associated with this interface.
        /// </summary>
        cliIAttnNode Attn { get; }

        /// <summary>
        /// The cliIMotionAudit interface associated with this interface.
        /// </summary>
        cliIMotionAudit MotionAudit { get; }

        /// <summary>
        /// The cliINode interface associated with this interface.
        /// </summary>
        cliINode Node { get; }
    }
}
