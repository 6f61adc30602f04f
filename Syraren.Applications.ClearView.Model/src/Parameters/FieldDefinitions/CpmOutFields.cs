/*
 * Builds the layout of a node's output register, made only of 1-bit flags. The EtherNet/IP drive,
 * which is connected through the I/O hub, gets bits 0 to 10, mostly unnamed, with IOHubConnection
 * at bit 10; every other node gets bits 0 to 15, ending with the limit-hit flags. Several bits carry a predicate from
 * ShowIfIsAdvanced, which asks HelperFunctions.IsAdvanced about the node's ID and type instead of
 * looking at the bit.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Syraren.Applications.ClearView.Model.Helpers;
using sFndCLIWrapper;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    /// <summary>
    /// Field definitions for reading bit registers
    /// </summary>
    internal class CpmOutFields : IRegisterFields
    {
        /// <summary>
        /// Read when GetFields picks a layout and again each time an advanced-only predicate runs,
        /// so those predicates see the node as it is when they are evaluated.
        /// </summary>
        private readonly cliINode m_node;

        internal CpmOutFields(cliINode node)
        {
            m_node = node;
        }

        /// <summary>
        /// The returned predicate ignores its uint argument, so a field using it is shown or hidden
        /// the same way for every value; each call makes a new delegate.
        /// </summary>
        private Predicate<uint> ShowIfIsAdvanced()
        {
            return (value) => HelperFunctions.IsAdvanced(m_node.Info.Ex.NodeID, m_node.Info.NodeType());
        }
	

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // s750 (the EtherNet/IP native drive, whose enable request is in its controlword) only
            // blanks the EnableReq name at bit 2; the bit stays listed so the fields after it
            // keep their positions.
            var s750 = m_node.Info.Ex.NodeID == cliNodeIds.NODEID_IP_NATIVE;
            // Threaded through every call by out and then ref, so entries stay in bit order.
            BitVector32.Section temp;
	    
	    // This layout stops at bit 10 and names that bit IOHubConnection with ZeroOne, where the
	    // general layout leaves bit 10 unnamed and continues to bit 15.
	    if (m_node.Info.Ex.NodeID == cliNodeIds.NODEID_IP) {
                return new List<FieldDefinition>
	        {
                    CreateInitialField(out temp, null, 0, 1, null, FieldState.OnOff),
                    CreateField(ref temp, null, 1, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "EnableReq", 2, 1, null, FieldState.OnOff),
                    CreateField(ref temp, null, 3, 1, null, FieldState.OnOff),
                    CreateField(ref temp, null, 4, 1, ShowIfIsAdvanced(), FieldState.OnOff),
                    CreateField(ref temp, null, 5, 1, null, FieldState.OnOff),
                    CreateField(ref temp, null, 6, 1, null, FieldState.OnOff),
                    CreateField(ref temp, null, 7, 1, ShowIfIsAdvanced(), FieldState.OnOff),
                    CreateField(ref temp, null, 8, 1, ShowIfIsAdvanced(), FieldState.OnOff),
                    CreateField(ref temp, null, 9, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "IOHubConnection", 10, 1, null, FieldState.ZeroOne)
                };
            } else {
	        return new List<FieldDefinition>
	        {
                    CreateInitialField(out temp, null, 0, 1, null, FieldState.OnOff),
                    CreateField(ref temp, null, 1, 1, null, FieldState.OnOff),
                    CreateField(ref temp, s750 ? null : "EnableReq", 2, 1, null, FieldState.OnOff),
                    CreateField(ref temp, null, 3, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "Trigger", 4, 1, ShowIfIsAdvanced(), FieldState.OnOff),
                    CreateField(ref temp, "NodeStop", 5, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "ResetTimer", 6, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "XPSattn0", 7, 1, ShowIfIsAdvanced(), FieldState.OnOff),
                    CreateField(ref temp, "XPSattn1", 8, 1, ShowIfIsAdvanced(), FieldState.OnOff),
                    CreateField(ref temp, null, 9, 1, null, FieldState.OnOff),
                    CreateField(ref temp, null, 10, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "TerminateHomeMove", 11, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "StartPosTrqFldBk", 12, 1, ShowIfIsAdvanced(), FieldState.OnOff),
                    CreateField(ref temp, "StartNegTrqFldBk", 13, 1, ShowIfIsAdvanced(), FieldState.OnOff),
                    CreateField(ref temp, "PosLimitHit", 14, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "NegLimitHit", 15, 1, null, FieldState.OnOff)
                };
	    }
        }
    }
}
