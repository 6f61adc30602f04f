/*
 * Describes the 32-bit hardware configuration register of a node, where many bit names depend on
 * the node's firmware version code, node type and hardware platform. GetFields evaluates those
 * conditions once per call and then builds the list in order, opening one section at bit 0 and
 * passing it by reference to every later entry. A bit whose condition fails keeps its offset and
 * width but gets a null name. Three bits also get a predicate from IsACGreenOrValIsNonZero.
 */
using System;
using System.Collections.Generic;

using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class CpmHwConfigFields : IRegisterFields
    {
        private readonly cliINode m_node;

        internal CpmHwConfigFields(cliINode node)
        {
            m_node = node;
        }

        /// <summary>
        /// Reads the platform once when called and captures the result. The returned predicate is
        /// therefore true for every value on the ACGreen platform and, elsewhere, true only for
        /// nonzero values: 0 gives false and 1 gives true. GetFields calls it separately for bits
        /// 16, 17 and 30, so each gets its own delegate.
        /// </summary>
        private Predicate<uint> IsACGreenOrValIsNonZero()
        {
            bool isAcGreen = m_node.Info.Ex.HardwarePlatform == cliMNOptionReg._hwPlatforms.hwPlatform_ACGreen;
            return value => isAcGreen || value != 0;
        }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // The four thresholds are inclusive and ascending (5632, 5633, 5640, 8192), so
            // hasMlP12 implies the other three.
            bool hasSeV111k4 = m_node.Info.FirmwareVersionCode.Value() >= 5632;
            bool hasSeViiK5 = m_node.Info.FirmwareVersionCode.Value() >= 5633;
            bool hasSeViiK12 = m_node.Info.FirmwareVersionCode.Value() >= 5640;
            bool hasMlP12 = m_node.Info.FirmwareVersionCode.Value() >= 8192;
            // True for a naCPM_INT node on any platform or for any node on the MN platform; it
            // controls the names of the capture-related bits 4 to 6, 10 and 11.
            bool isMnOrCus =  m_node.Info.NodeType() == cliIInfo._nodeTypes.naCPM_INT || m_node.Info.Ex.HardwarePlatform == cliMNOptionReg._hwPlatforms.hwPlatform_MN;
            bool isMl = m_node.Info.Ex.HardwarePlatform == cliMNOptionReg._hwPlatforms.hwPlatform_ML;

            // Worked case: an ML node with version code 5633 names VRSEnable, VectorValidation,
            // Step Position Format, Bus Power Source and AC Source Type. Because 5633 is below
            // 8192 and 5640, it leaves MotorType, IndexAvailable, bits 27 to 29 and UsingBlower
            // unnamed, among others. Offsets stay contiguous either way, since every entry keeps
            // its literal offset and width.
            return new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out var section, hasMlP12 && isMl ? "MotorType" : null, 0, 4, null, FieldStatesEnum.MotorType),
                IRegisterFields.CreateField(ref section, isMnOrCus ? "A After Start Source" : null, 4, 1, null, FieldStatesEnum.CommandedMeasured),
                IRegisterFields.CreateField(ref section, isMnOrCus ? "B Before End Source" : null, 5, 1, null, FieldStatesEnum.CommandedMeasured),
                IRegisterFields.CreateField(ref section, isMnOrCus ? "At Position Capture Source" : null, 6, 1, null, FieldStatesEnum.CommandedMeasured),
                IRegisterFields.CreateField(ref section, hasSeV111k4 ? "VRSEnable" : null, 7, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, hasSeV111k4 ? "VectorValidation" : null, 8, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, hasMlP12 ? "Drive Heater Enable" : null, 9, 1, null, FieldStatesEnum.HeaterDisableEnable),
                IRegisterFields.CreateField(ref section, isMnOrCus ? "Capture position when Input A..." : null, 10, 1, null, FieldStatesEnum.TurnsOffOn),
                IRegisterFields.CreateField(ref section, isMnOrCus ? "Capture position when Input B..." : null, 11, 1, null, FieldStatesEnum.TurnsOffOn),
                IRegisterFields.CreateField(ref section, "Scope Sampling", 12, 1, null, FieldStatesEnum.Oversampling),
                IRegisterFields.CreateField(ref section, "CommutationInitiation", 13, 1, null, FieldStatesEnum.CommutationInitiation),
                IRegisterFields.CreateField(ref section, "HomingType", 14, 1, null, FieldStatesEnum.HomingType),
                IRegisterFields.CreateField(ref section, hasSeV111k4 ? "Step Position Format" : null, 15, 1, null, FieldStatesEnum.StepDirQuad),
                IRegisterFields.CreateField(ref section, hasSeViiK5 ? "Bus Power Source" : null, 16, 1, IsACGreenOrValIsNonZero(), FieldStatesEnum.ACPower),
                IRegisterFields.CreateField(ref section, hasSeViiK5 ? "AC Source Type" : null, 17, 1, IsACGreenOrValIsNonZero(), FieldStatesEnum.ACPhase),
                IRegisterFields.CreateField(ref section, hasMlP12 && isMl ? "IndexAvailable" : null, 18, 1, null, FieldStatesEnum.NoYes),
                IRegisterFields.CreateField(ref section, hasMlP12 ? "Encoder Heater" : null, 19, 1, null, FieldStatesEnum.HeaterDisableEnable),
                IRegisterFields.CreateField(ref section, "CommutationModes", 20, 4, null, FieldStatesEnum.CommutationModes),
                IRegisterFields.CreateField(ref section, hasMlP12 ? "HomingExtended" : null, 24, 3, null, FieldStatesEnum.HomingExtended),
                IRegisterFields.CreateField(ref section, hasMlP12 && isMl ? "IndexVectorRefinement" : null, 27, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, hasMlP12 && isMl ? "EncoderDirSwap" : null, 28, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, hasMlP12 && isMl ? "PhaseDirSwap" : null, 29, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, hasSeViiK12 ? "UsingBlower" : null, 30, 1, IsACGreenOrValIsNonZero(), FieldStatesEnum.NoYes),
                IRegisterFields.CreateField(ref section, hasMlP12 ? "Input Filter" : null, 31, 1, null, FieldStatesEnum.NormalLowSpeed)
            };
        }
    }
}
