using System.Collections.Generic;

namespace CivBroker.Core;

/// <summary>
/// Scheduler abstraction. The algorithm can be swapped without changing the broker core.
/// </summary>
public interface ICivScheduler
{
    /// <summary>
    /// Selects the next endpoint to send a frame to.
    /// Returns null if no endpoint can service (no credit or no queued frames).
    /// </summary>
    EndpointContext? SelectNext(IReadOnlyList<EndpointContext> endpoints);
}
