/*
 * Defines an exception type with no state of its own, so each constructor only forwards its
 * arguments to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Syraren.Applications.ClearView.ViewModel.Parameter
{
    [Serializable]
    public class RequiredParamNotAvailableException : Exception
    {
        public RequiredParamNotAvailableException(string message) : base(message) 
        { }

        public RequiredParamNotAvailableException(string message, Exception innerException) : base(message, innerException) 
        { }

        /// <summary>
        /// Rebuilds a deserialized instance, with the base Exception constructor restoring the
        /// message and inner exception from info.
        /// </summary>
        public RequiredParamNotAvailableException(SerializationInfo info, StreamingContext context) : base(info, context) 
        { }
    }
}
