/*
 * Declares the tuning configuration register as sixteen field definitions chained through one
 * BitVector32.Section in list order. The number pairs run contiguously (0+2, 2+2, 4+3, then single
 * widths from 7 to 16, then 17+3, 20+3 and 23+9), so together they span positions 0 through 31.
 * Two fields use state sets other than OnOff: MtrVelEst for the three-wide field at 4 and
 * TuneConfigSource for the three-wide field at 20. Unlabelled ranges pass a null name.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class CpmTuneConfigRegFields : IRegisterFields
    {
        /// <summary>
        /// The internal constructor limits creation to this assembly. It takes no node, so the
        /// layout is identical for every caller.
        /// </summary>
        internal CpmTuneConfigRegFields() { }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Assigned by the out call for AntiHunt and then threaded by ref through each later
            // call, so moving an entry changes the section the following entries receive.
            BitVector32.Section section;
            var fields = new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out section, "AntiHunt", 0, 2,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 2, 2,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "MtrVelocityEst", 4, 3,
                    null, FieldStatesEnum.MtrVelEst),
                IRegisterFields.CreateField(ref section, "DontAskAboutLoad", 7, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "OptimizerRunning", 8, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "UseVelocityController", 9, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "TrackGains", 10, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "EnableFineTuning", 11, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "ExpertRAS", 12, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "DisableNonLinearGains", 13, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 14, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 15, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 16, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 17, 3,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "ConfigFileSource", 20, 3,
                    null, FieldStatesEnum.TuneConfigSource),
                IRegisterFields.CreateField(ref section, null, 23, 9,
                    null, FieldStatesEnum.OnOff),
            };
            // A new list is built on every call because nothing is cached in the instance.
            return fields;
        }

    }
}
