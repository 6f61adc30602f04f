/*
 * A typed node parameter: the general typed parameter contract joined with the node-specific
 * parameter contract.
 */
using System;

namespace Syraren.Applications.ClearView.Model.Parameters
{
    /// <summary>
    /// Interface for a typed parameter held by a node.
    /// </summary>
    public interface INodeParameter<T> : IParameter<T>, INodeParameterBase
        where T : IConvertible, IComparable
    {
        /// <summary>
        /// When true, uses the set MinValue and MaxValue. Must be reset by the client.
        /// </summary>
        new bool UseMinMax { get; set; }
        /// <summary>   Scale from the drive's base units. </summary>
        double ScaleFromBase { get; }
    }
}
