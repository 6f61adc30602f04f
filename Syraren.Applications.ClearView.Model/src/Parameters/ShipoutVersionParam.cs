/*
 * Exposes the firmware build, minor and major numbers and the settings version as separate fields
 * of one bit-field parameter. The static constructor builds the four field definitions once, in
 * sequence, passing section along through each CreateField call. Each instance then wraps every
 * definition in a ParamField bound to itself and registers it by name in m_fieldDictionary. The
 * four uint properties simply read their field's Value.
 */
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    using static IRegisterFields;

    internal class ShipoutVersionParam : NodeBitFieldParam, IShipoutVersionParam
    {
        private static readonly FieldDefinition FwBuildFieldDefinition;
        private static readonly FieldDefinition FwMinorFieldDefinition;
        private static readonly FieldDefinition FwMajorFieldDefinition;
        private static readonly FieldDefinition SettingsVersionFieldDefinition;

        private readonly IParamField m_fwBuildParam;
        private readonly IParamField m_fwMinorParam;
        private readonly IParamField m_fwMajorParam;
        private readonly IParamField m_settingsVersionParam;

        static ShipoutVersionParam()
        {
            // Read as start bit and width, the pairs sit end to end: bits 0–7, 8–11, 12–15 and
            // 16–30.
            FwBuildFieldDefinition = CreateInitialField(out var section, "FwBuild", 0, 8);
            FwMinorFieldDefinition = CreateField(ref section, "FwMinor", 8, 4);
            FwMajorFieldDefinition = CreateField(ref section, "FwMajor", 12, 4);
            SettingsVersionFieldDefinition = CreateField(ref section, "SettingsVersion", 16, 15);
        }

        public ShipoutVersionParam(cliIInfoEx cliIInfoEx, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider)
            : base(cliIInfoEx, paramInfo, writeAccessProvider, new Dictionary<string, IParamField>())
        {
            m_fwBuildParam = SetupParamField(FwBuildFieldDefinition);
            m_fwMinorParam = SetupParamField(FwMinorFieldDefinition);
            m_fwMajorParam = SetupParamField(FwMajorFieldDefinition);
            m_settingsVersionParam = SetupParamField(SettingsVersionFieldDefinition);
        }

        private IParamField SetupParamField(in FieldDefinition fieldDefinition)
        {
            IParamField field = new ParamField(this, fieldDefinition.Name, fieldDefinition.WordIndex, fieldDefinition.Section, fieldDefinition.States);

            // Dictionary.Add throws on a repeated name, so each definition can be set up only once
            // per instance.
            m_fieldDictionary.Add(fieldDefinition.Name, field);
            return field;
        }

        public uint FwMajor => m_fwMajorParam.Value;
        public uint FwMinor => m_fwMinorParam.Value;
        public uint FwBuild => m_fwBuildParam.Value;
        public uint SettingsVersion => m_settingsVersionParam.Value;
    }
}
