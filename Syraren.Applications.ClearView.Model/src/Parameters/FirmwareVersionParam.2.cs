/*
 * Exposes a firmware version parameter whose raw word is split into Build, Minor and Major bit
 * sections, plus a Complete section covering the low 15 bits. The static constructor builds the
 * section layout once, passing the running section by ref from one field to the next. Each
 * instance wraps every definition in a ParamField registered in the base field dictionary. Reads
 * format the three sections as Major.Minor.Build. Writes parse that same text, pack it into one
 * integer using the section offsets and hand it to the base as a hex string.
 */
namespace Syraren.Applications.ClearView.Model.Parameters
{
    using System;
    using System.Collections.Specialized;
    using Events;
    using FieldDefinitions;
    using WriteAccess;
    using sFndCLIWrapper;

    using Utilities.WeakEvents;
    using System.Collections.Generic;

    internal class FirmwareVersionParam : BitFieldParam, IFirmwareVersionParam
    {
        // ReSharper disable InconsistentNaming
        private readonly IParamField m_buildParam;
        private readonly IParamField m_minorParam;
        private readonly IParamField m_majorParam;
        private readonly IParamField m_completeParam;
        // ReSharper restore InconsistentNaming

        private static readonly FieldDefinition BuildFieldDefinition;
        private static readonly FieldDefinition MinorFieldDefinition;
        private static readonly FieldDefinition MajorFieldDefinition;
        private static readonly FieldDefinition CompleteFieldDefinition;

        static FirmwareVersionParam()
        {
            BitVector32.Section buildSection;
            BuildFieldDefinition = IRegisterFields.CreateInitialField(out buildSection, "Build", 0, 8, null, FieldStatesEnum.OnOff);
            MinorFieldDefinition = IRegisterFields.CreateField(ref buildSection, "Minor", 8, 4, null, FieldStatesEnum.OnOff);
            MajorFieldDefinition = IRegisterFields.CreateField(ref buildSection, "Major", 12, 4, null, FieldStatesEnum.OnOff);
            // Complete is built directly with BitVector32.CreateSection(0x7FFF), so it starts at
            // bit 0 and is 15 bits wide, overlapping the other three sections rather than
            // following them.
            CompleteFieldDefinition = new FieldDefinition("Complete", 0, BitVector32.CreateSection(0x7FFF), value => false, FieldStatesMapping.FieldStatesDictionary[FieldStatesEnum.BitValue]);
        }

        /// <summary>
        /// The base receives an empty dictionary; the four SetupParamField calls run after the base
        /// constructor and fill the field set, and each new ParamField reads its section from this
        /// object while it is being built.
        /// </summary>
        public FirmwareVersionParam(ICliBitFieldProvider paramProvider, cliIParamInfo paramInfo,
            IWriteAccessProvider writeAccessProvider) : base(paramProvider, paramInfo, new Dictionary<string, IParamField>(), writeAccessProvider)
        {
            m_buildParam = SetupParamField(BuildFieldDefinition);
            m_minorParam = SetupParamField(MinorFieldDefinition);
            m_majorParam = SetupParamField(MajorFieldDefinition);
            m_completeParam = SetupParamField(CompleteFieldDefinition);
        }

        /// <summary>
        /// Wraps one static definition in a ParamField bound to this parameter, adds it to
        /// m_fieldDictionary keyed by the definition's name, and returns it so the constructor can
        /// also keep a typed reference.
        /// </summary>
        private IParamField SetupParamField(FieldDefinition fieldDefinition)
        {
            var result = new ParamField(this, fieldDefinition.Name, fieldDefinition.WordIndex, fieldDefinition.Section, fieldDefinition.States);
            m_fieldDictionary.Add(fieldDefinition.Name, result);
            return result;
        }

        public uint Major => m_majorParam.Value;

        public uint Minor => m_minorParam.Value;

        public uint Build => m_buildParam.Value;

        public uint Complete => m_completeParam.Value;

        public override string Value
        {
            // Parts are printed without padding, e.g. Major 1, Minor 2, Build 30 reads as 1.2.30.
            get { return $"{Major}.{Minor}.{Build}"; }
            protected set
            {
                // Accepting a value will be complicated, each of Major, Minor, and Build can overflow
                string[] versionSplit = value.Split('.');
                if(versionSplit.Length != 3)
                    throw new ArgumentException("Invalid value format. Expected: <Major>.<Minor>.<Build> Received: " + value);
                // Only digit characters pass, so signs and spaces fail; an empty part as in '1..3'
                // passes this loop but then fails in byte.Parse with a FormatException.
                foreach(string versionSection in versionSplit)
                {
                    for(int i = 0; i < versionSection.Length; i++)
                        if(!char.IsDigit(versionSection[i]))
                            throw new ArgumentException("Invalid value format. Unexpected character in '" + value + "'. Version must be numeric.");
                }

                // Parsing into byte caps each part at 255, so larger numbers throw
                // OverflowException from byte.Parse before the section checks run.
                byte major = byte.Parse(versionSplit[0]), minor = byte.Parse(versionSplit[1]), build = byte.Parse(versionSplit[2]);

                // Major and Minor are checked against their section masks; Build is limited only
                // by the byte parse above.
                if(major > MajorFieldDefinition.Section.Mask)
                    throw new OverflowException($"Major Version overflow. Max value: {MajorFieldDefinition.Section.Mask} Supplied: {major}");
                if(minor > MinorFieldDefinition.Section.Mask)
                    throw new OverflowException($"Minor Version overflow. Max value: {MinorFieldDefinition.Section.Mask} Supplied: {minor}");

                // Convert into a raw packet and send
                int combined = ((major << MajorFieldDefinition.Section.Offset) |
                                (minor << MinorFieldDefinition.Section.Offset) |
                                (build << BuildFieldDefinition.Section.Offset));
                // The packed integer is passed to the base setter as hex text, e.g. 4660 becomes
                // 0x1234.
                base.Value = $"0x{combined:X}";
            }
        }
    }
}
