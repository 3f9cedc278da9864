using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace CivBroker.Core;

/// <summary>
/// Thread-safe cache for CI-V command responses to reduce serial bus traffic.
/// Caches responses based on command signature and invalidates on write commands.
/// </summary>
public sealed class CivResponseCache : IDisposable
{
    private readonly ConcurrentDictionary<string, CacheEntry> _cache = new();
    private readonly ConcurrentDictionary<byte, ConcurrentDictionary<string, byte>> _commandIndex = new();
    private readonly TimeSpan _defaultTtl;
    private readonly int _maxEntries;
    private bool _disposed;

    // Cache statistics
    private long _totalHits;
    private long _totalMisses;

    public CivResponseCache(TimeSpan? defaultTtl = null, int maxEntries = 1000)
    {
        _defaultTtl = defaultTtl ?? TimeSpan.FromMilliseconds(500);
        _maxEntries = maxEntries;
    }

    /// <summary>
    /// Attempts to retrieve a cached response for the given request.
    /// Adapts the response address to match the request for proper correlation.
    /// </summary>
    public bool TryGet(CivFrame request, out CivFrame? response)
    {
        if (_disposed)
        {
            response = null;
            Interlocked.Increment(ref _totalMisses);
            return false;
        }

        var key = GetCacheKey(request);

        if (_cache.TryGetValue(key, out var entry))
        {
            if (entry.IsValid())
            {
                // Rewrite response address to match requester
                // CI-V responses swap To↔From, so we set To=requester's From
                if (request.Raw.Length < 4)
                {
                    response = null;
                    Interlocked.Increment(ref _totalMisses);
                    return false;
                }

                var clientAddr = request.Raw[3];
                response = RewriteResponseAddress(entry.Response, clientAddr);

                entry.IncrementHits();
                Interlocked.Increment(ref _totalHits);
                return true;
            }
            else
            {
                // Expired, remove it
                _cache.TryRemove(key, out _);
            }
        }

        response = null;
        Interlocked.Increment(ref _totalMisses);
        return false;
    }

    /// <summary>
    /// Stores a response in the cache with optional TTL override.
    /// </summary>
    public void Set(CivFrame request, CivFrame response, TimeSpan? ttl = null)
    {
        if (_disposed)
            return;

        // Don't cache ACK/NAK responses (they're command-specific)
        if (IsAckOrNak(response))
            return;

        var key = GetCacheKey(request);
        var entry = new CacheEntry(response, ttl ?? _defaultTtl);

        _cache.AddOrUpdate(key, entry, (k, v) => entry);

        // Index by command for fast invalidation
        if (request.Raw.Length >= 6)
        {
            var command = request.Raw[4];
            _commandIndex.GetOrAdd(command, _ => new ConcurrentDictionary<string, byte>())[key] = 0;
        }

        // Simple LRU: if cache too large, remove oldest
        if (_cache.Count > _maxEntries)
        {
            EvictOldEntries();
        }
    }

    /// <summary>
    /// Invalidates all cached responses for a specific command.
    /// Critical for cache coherency when command state changes.
    /// </summary>
    public void Invalidate(byte command)
    {
        if (_disposed)
            return;

        if (_commandIndex.TryRemove(command, out var keys))
        {
            foreach (var key in keys.Keys)
            {
                _cache.TryRemove(key, out _);
            }
        }
    }

    /// <summary>
    /// Clears all cached entries.
    /// </summary>
    public void Clear()
    {
        if (_disposed)
            return;

        _cache.Clear();
        _commandIndex.Clear();
    }

    /// <summary>
    /// Gets cache statistics.
    /// </summary>
    public CacheStats GetStats()
    {
        var validEntries = _cache.Values.Count(e => e.IsValid());

        var hits = (ulong)Interlocked.Read(ref _totalHits);
        var misses = (ulong)Interlocked.Read(ref _totalMisses);
        var total = hits + misses;

        return new CacheStats
        {
            TotalEntries = _cache.Count,
            ValidEntries = validEntries,
            TotalHits = hits,
            TotalRequests = total,
            HitRate = total > 0 ? hits / (double)total : 0.0
        };
    }

    private string GetCacheKey(CivFrame frame)
    {
        if (frame.Raw.Length < 6)
            return string.Empty;

        // Key format: "Command:PayloadLength:PayloadHex"
        // This allows us to invalidate by command easily while still matching payloads
        var command = frame.Raw[4];
        var payload = frame.Raw.Skip(5).Take(frame.Raw.Length - 6).ToArray();
        var payloadHex = BitConverter.ToString(payload).Replace("-", "");
        return $"{command:X2}:{payload.Length}:{payloadHex}";
    }

    /// <summary>
    /// Rewrites a cached response to be addressed to a specific client.
    /// Changes the "To" field to match the client's "From" field.
    /// </summary>
    private CivFrame RewriteResponseAddress(CivFrame cached, byte clientAddr)
    {
        if (!CivProtocol.IsValidFrame(cached.Raw) || cached.Raw.Length < 6)
            return cached;

        var rewritten = (byte[])cached.Raw.Clone();
        rewritten[2] = clientAddr; // Change "To" to match requester's "From"

        return new CivFrame { Raw = rewritten };
    }

    private bool IsAckOrNak(CivFrame frame)
    {
        if (frame.Raw.Length < 6)
            return false;

        var command = frame.Raw[4];
        return command == CivProtocol.Ack || command == CivProtocol.Nak;
    }

    private void EvictOldEntries()
    {
        // Remove expired entries first
        foreach (var key in _cache.Where(kvp => !kvp.Value.IsValid()).Select(kvp => kvp.Key).ToList())
        {
            _cache.TryRemove(key, out _);
        }

        // If still too many, remove oldest by last access time
        if (_cache.Count > _maxEntries)
        {
            var toRemove = _cache
                .OrderBy(kvp => kvp.Value.LastAccessTime)
                .Take(_cache.Count - _maxEntries)
                .Select(kvp => kvp.Key)
                .ToList();

            foreach (var key in toRemove)
            {
                _cache.TryRemove(key, out _);
            }
        }
    }

    public void Dispose()
    {
        if (_disposed)
            return;

        _disposed = true;
        _cache.Clear();
        _commandIndex.Clear();
    }

    /// <summary>
    /// Cache entry with TTL and LRU tracking.
    /// </summary>
    private sealed class CacheEntry
    {
        public CivFrame Response { get; }
        public DateTime ExpiryTime { get; }
        public DateTime LastAccessTime { get; private set; }

        private long _hits;
        public long Hits => System.Threading.Volatile.Read(ref _hits);

        public CacheEntry(CivFrame response, TimeSpan ttl)
        {
            Response = response;
            ExpiryTime = DateTime.UtcNow + ttl;
            LastAccessTime = DateTime.UtcNow;
            _hits = 0;
        }

        public bool IsValid() => DateTime.UtcNow < ExpiryTime;

        public void IncrementHits()
        {
            Interlocked.Increment(ref _hits);
            LastAccessTime = DateTime.UtcNow;
        }
    }
}

/// <summary>
/// Cache performance statistics.
/// </summary>
public struct CacheStats
{
    public int TotalEntries { get; init; }
    public int ValidEntries { get; init; }
    public ulong TotalHits { get; init; }
    public ulong TotalRequests { get; init; }
    public double HitRate { get; init; }
}
