/*
 * Tracks command throughput, latency and error counts for the broker and turns them into a
 * point-in-time snapshot. RecordCommand adds each latency to an all-time total and to two bounded
 * recent queues under one lock. Arrival times are kept only for the last five seconds, and
 * latencies are capped at the newest 100 samples. After each command it also raises the stored
 * peak rate. Timeout and write-failure counters are bumped without the lock. GetSnapshot merges
 * these figures with cache stats and per-endpoint figures supplied by the caller into
 * TelemetrySnapshot and EndpointStats objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CivBroker.Core;

/// <summary>
/// Comprehensive telemetry and metrics tracking for the CI-V broker.
/// Provides real-time KPIs and historical statistics for monitoring and optimization.
/// </summary>
public sealed class BrokerTelemetry
{
    // Real-time metrics (last N samples)
    private readonly Queue<DateTime> _recentCommands = new();
    /// <summary>
    /// Bounded by sample count rather than by time, so latency averages and peaks cover the last
    /// 100 commands however old they are.
    /// </summary>
    private readonly Queue<double> _recentLatencies = new();
    /// <summary>
    /// Guards both queues, the latency total and the peak rate, which all change together in
    /// RecordCommand.
    /// </summary>
    private readonly object _metricsLock = new();

    // Historical counters (atomic; the latency total is kept under _metricsLock)
    private long _totalCommands;
    private long _totalTimeouts;
    private long _totalWriteFailures;
    /// <summary>
    /// A double cannot be incremented with Interlocked, so this total is only added to inside the
    /// lock.
    /// </summary>
    private double _totalLatencyMs;

    // Sliding window for commands/sec (last 5 seconds)
    private const int SlidingWindowSeconds = 5;
    private const int MaxLatencySamples = 100;

    /// <summary>
    /// Written only in RecordCommand, so it reflects the rate seen right after a command was
    /// recorded, never a rate observed at snapshot time.
    /// </summary>
    private double _peakCommandsPerSecond;
    private readonly DateTime _startTime = DateTime.UtcNow;

    public DateTime StartTime => _startTime;
    public TimeSpan Uptime => DateTime.UtcNow - _startTime;

    public void RecordCommand(double latencyMs)
    {
        System.Threading.Interlocked.Increment(ref _totalCommands);

        lock (_metricsLock)
        {
            _totalLatencyMs += latencyMs;
            var now = DateTime.UtcNow;
            _recentCommands.Enqueue(now);
            _recentLatencies.Enqueue(latencyMs);

            // Clean old samples outside sliding window
            var cutoff = now.AddSeconds(-SlidingWindowSeconds);
            // Arrival times are enqueued in order, so trimming from the front until the first
            // in-window entry removes every stale one.
            while (_recentCommands.Count > 0 && _recentCommands.Peek() < cutoff)
                _recentCommands.Dequeue();

            // Limit latency samples
            while (_recentLatencies.Count > MaxLatencySamples)
                _recentLatencies.Dequeue();

            // Update peak
            var currentRate = GetCommandsPerSecond();
            if (currentRate > _peakCommandsPerSecond)
                _peakCommandsPerSecond = currentRate;
        }
    }

    public void RecordTimeout()
    {
        System.Threading.Interlocked.Increment(ref _totalTimeouts);
    }

    public void RecordWriteFailure()
    {
        System.Threading.Interlocked.Increment(ref _totalWriteFailures);
    }

    public double GetCommandsPerSecond()
    {
        lock (_metricsLock)
        {
            // A single timestamp gives no span to divide by, so the rate reads as zero until there
            // are two.
            if (_recentCommands.Count < 2)
                return 0.0;

            var now = DateTime.UtcNow;
            var oldest = _recentCommands.Peek();
            var duration = (now - oldest).TotalSeconds;

            // The span runs from the oldest kept command to now. Three commands within 0.2 s give
            // 3 / 1.0 = 3.0 rather than 15. Ten commands whose oldest is 4 s back give 10 / 4 =
            // 2.5.
            if (duration < 1.0)
                duration = 1.0; // Minimum 1 second window

            return _recentCommands.Count / duration;
        }
    }

    public double GetAverageLatencyMs()
    {
        lock (_metricsLock)
        {
            return _recentLatencies.Count > 0
                ? _recentLatencies.Average()
                : 0.0;
        }
    }

    public double GetPeakLatencyMs()
    {
        lock (_metricsLock)
        {
            return _recentLatencies.Count > 0
                ? _recentLatencies.Max()
                : 0.0;
        }
    }

    public TelemetrySnapshot GetSnapshot(CacheStats cacheStats, IReadOnlyList<EndpointContext> endpoints)
    {
        // Each counter is read separately, so the set of totals is not one atomic picture while
        // commands are still arriving.
        var total = System.Threading.Interlocked.Read(ref _totalCommands);
        var timeouts = System.Threading.Interlocked.Read(ref _totalTimeouts);
        var writeFailures = System.Threading.Interlocked.Read(ref _totalWriteFailures);
        var totalLatency = System.Threading.Volatile.Read(ref _totalLatencyMs);

        // The rate, average and peak each take the lock on their own, so they may reflect slightly
        // different sample sets.
        return new TelemetrySnapshot
        {
            CommandsPerSecond = GetCommandsPerSecond(),
            AverageLatencyMs = GetAverageLatencyMs(),
            PeakLatencyMs = GetPeakLatencyMs(),
            CacheHitRate = cacheStats.HitRate,
            CacheHits = cacheStats.TotalHits,
            CacheMisses = cacheStats.TotalRequests - cacheStats.TotalHits,
            TotalCommands = total,
            TotalTimeouts = timeouts,
            TotalWriteFailures = writeFailures,
            TotalErrors = timeouts + writeFailures,
            AverageLatencyMsAllTime = total > 0 ? totalLatency / total : 0.0,
            Uptime = Uptime,
            PeakCommandsPerSecond = _peakCommandsPerSecond,
            EndpointStats = endpoints.Select(ep => new EndpointStats
            {
                Name = ep.Name,
                QueueDepth = ep.GetQueueDepth(),
                HealthState = ep.GetHealthState(),
                HasActiveTransaction = ep.GetActiveTransaction() != null,
                PacketsRx = ep.PacketsRx,
                PacketsTx = ep.PacketsTx
            }).ToList()
        };
    }
}

/// <summary>
/// Point-in-time telemetry snapshot with all KPIs.
/// </summary>
public sealed class TelemetrySnapshot
{
    // === Real-time Performance ===
    public double CommandsPerSecond { get; init; }
    public double AverageLatencyMs { get; init; }
    public double PeakLatencyMs { get; init; }

    // === Cache Efficiency ===
    public double CacheHitRate { get; init; }
    /// <summary>
    /// Misses are derived as requests minus hits. For example, 80 requests with 60 hits give 20
    /// misses.
    /// </summary>
    public ulong CacheHits { get; init; }
    public ulong CacheMisses { get; init; }

    // === Historical Totals ===
    public long TotalCommands { get; init; }
    public long TotalTimeouts { get; init; }
    public long TotalWriteFailures { get; init; }
    /// <summary>
    /// Sum of timeouts and write failures. With 3 + 1 errors over 200 commands, ErrorRate is 0.02.
    /// </summary>
    public long TotalErrors { get; init; }
    /// <summary>
    /// All-time total latency divided by all-time command count. For example, 2000 ms over 40
    /// commands gives 50.
    /// </summary>
    public double AverageLatencyMsAllTime { get; init; }

    // === Reliability ===
    public double ErrorRate => TotalCommands > 0 ? TotalErrors / (double)TotalCommands : 0.0;

    // === System Health ===
    public TimeSpan Uptime { get; init; }
    public double PeakCommandsPerSecond { get; init; }

    // === Traffic Optimization ===
    public double TrafficSavedPercent => CacheHitRate * 100.0;

    // === Per-Client Details ===
    public List<EndpointStats> EndpointStats { get; init; } = new();
}

/// <summary>
/// Per-endpoint statistics.
/// </summary>
public sealed class EndpointStats
{
    public string Name { get; init; } = "";
    public int QueueDepth { get; init; }
    /// <summary>
    /// Taken from GetHealthState, which can itself switch a silent endpoint to Dead while the
    /// snapshot is being built.
    /// </summary>
    public EndpointHealthState HealthState { get; init; }
    public bool HasActiveTransaction { get; init; }
    public long PacketsRx { get; init; }
    public long PacketsTx { get; init; }
}
