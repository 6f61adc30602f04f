/*
 * Read-only result of IFieldStatesBuilder: a map from uint to state text, plus a default format
 * text.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    public interface IFieldStates
    {
        IDictionary<uint, string> FieldStatesDictionary { get; }
        string DefaultFieldStateFormat { get; }
    }
}
