/*
 * Maps raw field values to state names through a fluent builder. The builder collects entries and
 * a default format string, and build() hands both to a FieldStates that keeps the same dictionary
 * reference.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    public class FieldStates : IFieldStates
    {
        public class FieldStatesBuilder : IFieldStatesBuilder
        {
            public IDictionary<uint, string> FieldStatesDictionary { get; set; }
            public string DefaultFieldStateFormat { get; set; }

            public FieldStatesBuilder()
            {
                FieldStatesDictionary = new Dictionary<uint, string>();
                DefaultFieldStateFormat = "Internal Mode {0}";
            }

            public IFieldStatesBuilder AddState(uint bit, string state)
            {
                // Uses the dictionary's Add, so with the default Dictionary a repeated key throws
                // ArgumentException instead of replacing the name.
                FieldStatesDictionary.Add(bit, state);
                return this;
            }

            public IFieldStatesBuilder SetDefaultStateFormat(string defaultState)
            {
                DefaultFieldStateFormat = defaultState;
                return this;
            }

            public IFieldStates build() { return new FieldStates(this); }
        }

        /// <summary>
        /// Built once for the type: 0 maps to OFF, 1 maps to ON, and the format stays Internal Mode
        /// {0}.
        /// </summary>
        public readonly static IFieldStates DEFAULT_FIELD_STATES = new FieldStatesBuilder()
            .AddState(0, "OFF")
            .AddState(1, "ON")
            .build();

        public IDictionary<uint, string> FieldStatesDictionary { get; private set; }

        public string DefaultFieldStateFormat { get; private set; }

        private FieldStates(FieldStatesBuilder builder)
        {
            // The dictionary is shared rather than copied, so states added through the same
            // builder after build() also appear here.
            FieldStatesDictionary = builder.FieldStatesDictionary;
            DefaultFieldStateFormat = builder.DefaultFieldStateFormat;
        }
    }
}
