/*
 * Builds the bit-field layout of a node's option register, choosing the layout from the ID of the
 * node given at construction. The I/O hub gets its own list covering bits 0 to 30, with several
 * unnamed fields. Every other node gets a shared block for bits 0 to 15, then a block at bits 16
 * to 18 that differs for the EtherNet/IP drive, then a shared tail for bits 19 to 30. GetFields reads the node ID on every call, so the layout follows the node's current ID.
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
    internal class CpmOptionFields : IRegisterFields
    {
        /// <summary>
        /// Set once in the constructor and never replaced; a null node is not rejected there, and
        /// GetFields would then throw when it reads Info.
        /// </summary>
        private readonly cliINode m_node;

        internal CpmOptionFields(cliINode node)
        {
            m_node = node;
        }


        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // CreateInitialField sets temp through out, and every later CreateField takes it by
            // ref, so each call works from the section the call before left; entries therefore
            // stay in ascending bit order, and each start bit is the previous start plus its
            // width, e.g. Product at 4 with width 2 is followed by a field at 6.
            BitVector32.Section temp;
	    List<FieldDefinition> fieldDefinitions = new List<FieldDefinition>();
	    
	    // The hub's layout is a separate list rather than a patch of the shared one, because bits
	    // 0 to 3 here form one unnamed 4-bit field where the other layout has four named 1-bit
	    // fields.
	    if (m_node.Info.Ex.NodeID == cliNodeIds.NODEID_IP_HUB) {
                 fieldDefinitions.AddRange(new List<FieldDefinition> {
                    CreateInitialField(out temp, null, 0, 4, null, FieldState.OnOff),
                    CreateField(ref temp, "Product", 4, 2, null, FieldState.Product),
                    CreateField(ref temp, "RestrictedIO", 6, 1, null, FieldState.RestrictedIO),
                    CreateField(ref temp, "VectorLock", 7, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "OptionBrd", 8, 2, null, FieldState.BitValue),
                    CreateField(ref temp, "IgnoreIndx", 10, 1, null, FieldState.OnOff),
                    CreateField(ref temp, null, 11, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "HwPlatform", 12, 4, null, FieldState.HwPlatform),
                    CreateField(ref temp, "MotorsAvail", 16, 2, null, FieldState.MotorsAvailable),
                    CreateField(ref temp, null, 18, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "FWverMask", 19, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "ShipVerSet", 20, 1, null, FieldState.OnOff),
                    CreateField(ref temp, null, 21, 4, null, FieldState.OnOff),
                    CreateField(ref temp, "Debug", 25, 3, null, FieldState.BitValue),
                    CreateField(ref temp, null, 28, 3, null, FieldState.OnOff)
                });
            }
	    else {
                // The AddRange calls below continue the same temp chain, so they must run in this
                // order for bits 16 and 19 to follow bit 15.
                fieldDefinitions.AddRange(new List<FieldDefinition>
                {
                    CreateInitialField(out temp, "VoltMode", 0, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "RuntimeCal", 1, 1, null, FieldState.DisableEnable),
                    CreateField(ref temp, "ClockCal", 2, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "DirCwPositive", 3, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "Product", 4, 2, null, FieldState.Product),
                    CreateField(ref temp, "Advanced", 6, 1, null, FieldState.BasicAdvanced),
                    CreateField(ref temp, "VectorLock", 7, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "IndexTolerance", 8, 2, null, FieldState.BitValue),
                    CreateField(ref temp, "IgnoreIndx", 10, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "NoVectUpdate", 11, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "HwPlatform", 12, 4, null, FieldState.HwPlatform)
                });

                // Both branches cover exactly bits 16 to 18, three 1-bit flags or one 3-bit
                // RASGroup, so the shared tail that starts at bit 19 lines up either way.
                if (m_node.Info.Ex.NodeID == cliNodeIds.NODEID_IP)
                {
                    fieldDefinitions.AddRange(new List<FieldDefinition>
                    {
                        CreateField(ref temp, "MotorVelocityMovesOnly", 16, 1, null, FieldState.OnOff),
                        CreateField(ref temp, "MotorFeedbackTypeVariant", 17, 1, null, FieldState.OnOff),
                        CreateField(ref temp, "Enhanced", 18, 1, null, FieldState.OnOff)
                    });
                }
                else
                {
                    fieldDefinitions.Add(CreateField(ref temp, "RASGroup", 16, 3, null, FieldState.DelaySeed));
                }

                // The tail ends at bit 30 (28 plus width 3), so bit 31 has no field in either
                // layout.
                fieldDefinitions.AddRange(new List<FieldDefinition>
                {
                    CreateField(ref temp, "FWverMask", 19, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "ShipVerSet", 20, 1, null, FieldState.OnOff),
                    CreateField(ref temp, "Vendor", 21, 4, null, FieldState.Vendor),
                    CreateField(ref temp, "Debug", 25, 3, null, FieldState.BitValue),
                    CreateField(ref temp, "SensorlessDelaySeed", 28, 3, null, FieldState.DelaySeed)
                });
            }	
	    
            return fieldDefinitions;
        }
    }
}
