/*
 * Exposes a packed version parameter as four named bit fields, built on BitFieldParam: firmware
 * build, minor and major numbers and a settings version. The field definitions are created once in
 * the static constructor and shared by all instances. Each instance wraps them in ParamField
 * objects, registers those in the inherited field dictionary, and reads them through the uint
 * properties.
 */
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    internal class ShipoutVersionParam : BitFieldParam, IShipoutVersionParam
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
            // The four calls share one offset variable, started by CreateInitialField and passed
            // by ref to each later CreateField in turn.
            FwBuildFieldDefinition = IRegisterFields.CreateInitialField(out var offset, "FwBuild", 0, 8);
            FwMinorFieldDefinition = IRegisterFields.CreateField(ref offset, "FwMinor", 8, 4);
            FwMajorFieldDefinition = IRegisterFields.CreateField(ref offset, "FwMajor", 12, 4);
            SettingsVersionFieldDefinition = IRegisterFields.CreateField(ref offset, "SettingsVersion", 16, 15);
        }

        /// <summary>
        /// An empty dictionary goes to the base class and is filled by SetupParamField below, so
        /// the fields exist only after this constructor body runs.
        /// </summary>
        public ShipoutVersionParam(ICliBitFieldProvider paramProvider, cliIParamInfo paramInfo, IWriteAccessProvider writeAccessProvider) : base(paramProvider, paramInfo, new Dictionary<string, IParamField>(), writeAccessProvider)
        {
            m_fwBuildParam = SetupParamField(FwBuildFieldDefinition);
            m_fwMinorParam = SetupParamField(FwMinorFieldDefinition);
            m_fwMajorParam = SetupParamField(FwMajorFieldDefinition);
            m_settingsVersionParam = SetupParamField(SettingsVersionFieldDefinition);
        }

        private IParamField SetupParamField(FieldDefinition fieldDefinition)
        {
            // Each field is added to m_fieldDictionary under its definition's name and also
            // returned, so the constructor can keep a typed reference to it.
            var fieldParam = new ParamField(this, fieldDefinition.Name, fieldDefinition.WordIndex, fieldDefinition.Section, fieldDefinition.States);
            m_fieldDictionary.Add(fieldDefinition.Name, fieldParam);
            return fieldParam;
        }

        /// <summary>
        /// Each version property reads the current value of its field rather than a stored copy.
        /// </summary>
        public uint FwMajor => m_fwMajorParam.Value;

        public uint FwMinor => m_fwMinorParam.Value;

        public uint FwBuild => m_fwBuildParam.Value;

        public uint SettingsVersion => m_settingsVersionParam.Value;
    }
}
