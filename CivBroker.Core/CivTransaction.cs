using System;
using System.Threading.Tasks;

namespace CivBroker.Core;

/// <summary>
/// Represents a CI-V command transaction waiting for response.
/// </summary>
public sealed class CivTransaction
{
    public required CivFrame Request { get; init; }
    public required Func<CivFrame, bool> MatchResponse { get; init; }
    public required TaskCompletionSource<CivFrame> Completion { get; init; }
    public DateTime DeadlineUtc { get; init; }

    /// <summary>
    /// Creation timestamp for latency measurement.
    /// </summary>
    public DateTime CreatedUtc { get; init; } = DateTime.UtcNow;

    public bool EchoReceived { get; set; }

    public DateTime? EchoReceivedUtc { get; set; }

    public DateTime? CompletedUtc { get; set; }

    public TimeSpan Duration => (CompletedUtc ?? DateTime.UtcNow) - CreatedUtc;
}
