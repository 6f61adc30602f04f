/*
 * Declares the direction tags and the contract for a named byte section of an EtherNet/IP
 * assembly.
 */
using System.Collections.Immutable;

namespace Syraren.IoHub.EthernetComms.EIP;

/// <summary>
/// The source of an assembly annotation's values
/// </summary>
public enum Source
{
    /// <summary>
    /// No assembly is assigned
    /// </summary>
    None,
    T2O,
    O2T,
}

public interface IEipAssemblySection
{
    string Name { get; }
    /// <summary>
    /// Index values may count from the end, such as ^1.
    /// </summary>
    Index StartByte { get; }
    Index EndByte { get; }
    Source DataSource { get; }
    ImmutableArray<byte> ValueRaw { get; }

    ImmutableArray<byte> CacheRaw(byte[] data);
}
