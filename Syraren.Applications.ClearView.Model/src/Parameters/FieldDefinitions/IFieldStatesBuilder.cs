/*
 * Fluent builder for IFieldStates: AddState and SetDefaultStateFormat each return the builder, so
 * calls chain, and Build produces the result.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    public interface IFieldStatesBuilder
    {
        public IDictionary<uint, string> FieldStatesDictionary { get;}
        public string DefaultFieldStateFormat { get; }
        /// <summary>
        /// Pairs a uint with a state text; with a dictionary behind it, adding the same uint twice
        /// may overwrite the first text or throw, depending on the implementation.
        /// </summary>
        public IFieldStatesBuilder AddState(uint bit, string state);
        public IFieldStatesBuilder SetDefaultStateFormat(string defaultState);
        public IFieldStates Build();
    }
}
