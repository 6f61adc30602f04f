/*
 * Holds a field's value-to-label table plus a composite format string with a {0} slot. An instance
 * can only be created through the nested builder, because the constructor is private. A new
 * builder starts with an empty table and the format "Internal Mode {0}". AddState and
 * SetDefaultStateFormat return the builder so the calls chain, and Build wraps whatever the
 * builder holds at that point.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    public class FieldStates : IFieldStates
    {
        public static readonly IFieldStates DefaultFieldStates = new FieldStatesBuilder().AddState(0, "OFF").AddState(1, "ON").Build();

        public IDictionary<uint, string> FieldStatesDictionary { get; private set; }

        public string DefaultFieldStateFormat { get; private set; }

        private FieldStates(FieldStatesBuilder builder)
        {
            // The dictionary reference is shared, not copied, so states added to the builder after
            // Build also appear in this instance.
            this.FieldStatesDictionary = builder.FieldStatesDictionary;
            this.DefaultFieldStateFormat = builder.DefaultFieldStateFormat;
        }

        public class FieldStatesBuilder : IFieldStatesBuilder
        {
            public FieldStatesBuilder()
            {
                this.FieldStatesDictionary = new Dictionary<uint, string>();
                this.DefaultFieldStateFormat = "Internal Mode {0}";
            }

            public IDictionary<uint, string> FieldStatesDictionary { get; set; }
            public string DefaultFieldStateFormat { get; set; }

            public IFieldStatesBuilder AddState(uint bit, string state)
            {
                // Dictionary.Add throws ArgumentException when the same value is added twice to
                // one builder.
                this.FieldStatesDictionary.Add(bit, state);
                return this;
            }

            public IFieldStatesBuilder SetDefaultStateFormat(string defaultState)
            {
                this.DefaultFieldStateFormat = defaultState;
                return this;
            }

            public IFieldStates Build()
            {
                return new FieldStates(this);
            }
        }
    }
}
