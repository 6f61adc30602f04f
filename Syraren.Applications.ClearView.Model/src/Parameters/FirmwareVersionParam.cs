/*
 * Presents the firmware version register as a bit-field parameter with Major, Minor, Build and
 * Complete fields. The field layout is built once in the static constructor. Each instance wraps
 * those definitions in ParamField views and registers them in the base class's field dictionary
 * under their names. Reading joins the cached field values as "Major.Minor.Build". Writing parses
 * that same text, checks the ranges, packs the parts into one integer and passes its bytes to the
 * base ValueSetRequest.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;
using Syraren.Applications.ClearView.Model.Parameters.WriteAccess;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;


namespace Syraren.Applications.ClearView.Model.Parameters
{
    class FirmwareVersionParam : NodeBitFieldParam, IFirmwareVersionParam
    {
        private static readonly FieldDefinition BuildFieldDefinition;
        private static readonly FieldDefinition MinorFieldDefinition;
        private static readonly FieldDefinition MajorFieldDefinition;
        private static readonly FieldDefinition CompleteFieldDefinition;

        static FirmwareVersionParam()
        {
            BuildFieldDefinition = IRegisterFields.CreateInitialField(out BitVector32.Section section,
                "Build", 0, 8, null, FieldState.OnOff);

            MinorFieldDefinition = IRegisterFields.CreateField(ref section,
                "Minor", 8, 4, null, FieldState.OnOff);
            MajorFieldDefinition = IRegisterFields.CreateField(ref section,
                "Major", 12, 4, null, FieldState.OnOff);

            // CreateSection(short.MaxValue) gives a 15-bit section at offset 0 with Mask 0x7FFF,
            // spanning bits 0 to 14 of word 0 independently of the three version fields.
            CompleteFieldDefinition = new FieldDefinition(name: "Complete",
                section: BitVector32.CreateSection(short.MaxValue),
                visibility: value => false, // Not displayed to user
                wordIndex: 0,
                fieldStates: FieldStatesMapping.FieldStatesDictionary[FieldState.BitValue]);
        }

        private readonly IParamField m_buildParam;
        private readonly IParamField m_minorParam;
        private readonly IParamField m_majorParam;
        private readonly IParamField m_completeParam;

        public FirmwareVersionParam(
            cliIInfoEx cliIInfoEx,
            cliIParamInfo paramInfo,
            IWriteAccessProvider writeAccessProvider) : base(cliIInfoEx, 
            paramInfo, 
            writeAccessProvider, 
            new Dictionary<string, IParamField>())
        {
            // Each SetupParamField call builds a ParamField that reads its bits from this register
            // immediately. This works because the base constructor has already run by this point.
            m_buildParam = SetupParamField(BuildFieldDefinition);
            m_minorParam = SetupParamField(MinorFieldDefinition);
            m_majorParam = SetupParamField(MajorFieldDefinition);
            m_completeParam = SetupParamField(CompleteFieldDefinition);
        }

        private IParamField SetupParamField(FieldDefinition fieldDefinition)
        {
            IParamField field = new ParamField(this, fieldDefinition.Name, fieldDefinition.WordIndex,
                fieldDefinition.Section, fieldDefinition.States);
            m_fieldDictionary.Add(fieldDefinition.Name, field);
            return field;
        }

        /// <summary>
        /// These return the fields' cached values, so they show the register as of each field's
        /// last Refresh.
        /// </summary>
        public uint Major => m_majorParam.Value;
        public uint Minor => m_minorParam.Value;
        public uint Build => m_buildParam.Value;
        public uint Complete => m_completeParam.Value;

        public string Value => $"{Major}.{Minor}.{Build}";

        /// <summary>
        /// Ignores the request without write access. Otherwise the text must split into exactly
        /// three dot-separated parts made only of digits. An empty part passes the digit loop, and
        /// byte.Parse then throws FormatException. Any part above 255 throws OverflowException from
        /// byte.Parse.
        /// </summary>
        public void ValueSetRequest(string value)
        {
            if (!WriteAccess)
            {
                return;
            }

            string[] valArr = value.Split('.');
            if (valArr.Length != 3)
            {
                throw new ArgumentException(
                    $"Invalid value format. Expected: <Major>.<Minor>.<Build> Received: {value}");
            }

            foreach (var str in valArr)
            {
                for (var i = 0; i < str.Length; ++i)
                {
                    if (!char.IsDigit(str[i]))
                    {
                        throw new ArgumentException($"Invalid value format. Unexpected character in '{value}'. Version must be numeric.");
                    }
                }
            }

            var major = byte.Parse(valArr[0], System.Globalization.CultureInfo.InvariantCulture);
            var minor = byte.Parse(valArr[1], System.Globalization.CultureInfo.InvariantCulture);
            var build = byte.Parse(valArr[2], System.Globalization.CultureInfo.InvariantCulture);

            // A part that fits in a byte can still be too wide for its field, so Major and Minor
            // are checked against their section masks. Build is bounded only by byte.Parse.
            if (major > MajorFieldDefinition.Section.Mask)
            {
                throw new OverflowException($"Major Version overflow. Max value: {MajorFieldDefinition.Section.Mask} Supplied: {major}");
            }

            if (minor > MinorFieldDefinition.Section.Mask)
            {
                throw new OverflowException($"Minor Version overflow. Max value: {MinorFieldDefinition.Section.Mask} Supplied: {minor}");
            }

            // Each byte is promoted to int and shifted to its section offset before the OR. With
            // Major at bit 12, Minor at bit 8 and Build at bit 0, "2.3.17" packs to 0x2000 | 0x300
            // | 0x11 = 0x2311, which is sent as the four bytes of that int.
            var field = (major << MajorFieldDefinition.Section.Offset |
                              minor << MinorFieldDefinition.Section.Offset |
                              build << BuildFieldDefinition.Section.Offset);
            ValueSetRequest(BitConverter.GetBytes(field));
        }
    }
}
