using System;

namespace CivBroker.Core;

/// <summary>
/// Immutable CI-V frame containing raw bytes.
/// </summary>
public sealed class CivFrame
{
    /// <summary>
    /// Raw frame bytes including preamble (FE FE), destination, source, command, 
    /// optional subcommand/data/checksum, and terminator (FD).
    /// </summary>
    public required byte[] Raw { get; init; }

    public override string ToString() => BitConverter.ToString(Raw).Replace("-", " ");
}
