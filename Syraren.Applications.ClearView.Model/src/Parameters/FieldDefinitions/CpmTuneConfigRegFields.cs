/*
 * Lays out the 32-bit tuning configuration register, from AntiHunt at bits 0 to 1 up to an unnamed
 * 8-bit field at bits 24 to 31. Only bit 18 depends on the node: it is named for ClearPath nodes
 * with a high enough firmware version code and is otherwise unnamed, but it always keeps its slot.
 */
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
    internal class CpmTuneConfigRegFields : IRegisterFields
    {
        private readonly cliINode m_node;

        internal CpmTuneConfigRegFields(cliINode node)
        {
            m_node = node;
        }
	

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Both tests must hold: a ClearPath node with version code 9735 gets the name, while
            // code 9734, or any other node ID, leaves it null; both values are read on each call.
            var isHomingStatus = (m_node.Info.Ex.NodeID == cliNodeIds.NODEID_CP && m_node.Info.FirmwareVersionCode.Value() >= 9735);
            // Each CreateField works from the section the previous call left in temp; the widths
            // add up to 32, with the last field running from 24 to 31.
            BitVector32.Section temp;
            return new List<FieldDefinition>
            {
                CreateInitialField(out temp, "AntiHunt", 0, 2, null, FieldState.OnOff),
                CreateField(ref temp, null, 2, 2, null, FieldState.OnOff),
                CreateField(ref temp, "MtrVelocityEst", 4, 3, null, FieldState.MtrVelEst),
                CreateField(ref temp,  "DontAskAboutLoad", 7, 1, null, FieldState.OnOff),
                CreateField(ref temp,  "OptimizerRunning", 8, 1, null, FieldState.OnOff),
                CreateField(ref temp,  "UseVelocityController", 9, 1, null, FieldState.OnOff),
                CreateField(ref temp,  "TrackGains", 10, 1, null, FieldState.OnOff),
                CreateField(ref temp,  "EnableFineTuning", 11, 1, null, FieldState.OnOff),
                CreateField(ref temp, "ExpertRAS", 12, 1, null, FieldState.OnOff),
                CreateField(ref temp, "DisableNonLinearGains", 13, 1, null, FieldState.OnOff),
                CreateField(ref temp, null, 14, 1, null, FieldState.OnOff),
                CreateField(ref temp, null, 15, 1, null, FieldState.OnOff),
                CreateField(ref temp, null, 16, 1, null, FieldState.OnOff),
                CreateField(ref temp, "SkipConfigErrorLogging", 17, 1, null, FieldState.OnOff),
                CreateField(ref temp, isHomingStatus ? "Persist Homing Status" : null, 18, 1, null, FieldState.OnOff),
                CreateField(ref temp, null, 19, 2, null, FieldState.OnOff),
                CreateField(ref temp, "ConfigFileSource", 21, 3, null, FieldState.TuneConfigSource),
                CreateField(ref temp, null, 24, 8, null, FieldState.OnOff)
            };
        }
    }
}
