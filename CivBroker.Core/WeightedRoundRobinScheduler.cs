using System.Collections.Generic;
using System.Linq;

namespace CivBroker.Core;

/// <summary>
/// Implements Weighted Round-Robin (WRR) scheduling with credit decrement.
/// Total cost per full cycle = Sum(Weight) instead of N * Weight.
/// </summary>
public sealed class WeightedRoundRobinScheduler : ICivScheduler
{
    public EndpointContext? SelectNext(IReadOnlyList<EndpointContext> endpoints)
    {
        // 1. Search for client with remaining credit that has queued frames
        foreach (var ep in endpoints)
        {
            if (ep.Credit > 0 && ep.Queue.Count > 0)
            {
                ep.Credit--;
                return ep;
            }
        }

        // 2. All clients with queued frames are out of credit → start new cycle
        foreach (var ep in endpoints)
        {
            ep.Credit = ep.Weight;
        }

        // 3. Retry once after refill; this turn spends credit like any other
        var next = endpoints.FirstOrDefault(e => e.Queue.Count > 0);
        if (next != null)
            next.Credit--;
        return next;
    }
}
