namespace CivBroker.Broker;

/// <summary>
/// Configuration options for the Civ Broker
/// </summary>
public sealed class BrokerOptions
{
    /// <summary>
    /// Enables debug logging for broker operations.
    /// When true, logs cache hits/misses and broadcast events.
    /// </summary>
    public bool EnableDebugLogging { get; init; }
    /// <summary>
    /// Maximum time to wait for a response to a radio command (milliseconds).
    /// After this timeout, the transaction will fail with a timeout exception.
    /// Default is 200ms. Increase if experiencing timeout issues.
    /// </summary>
    public int ResponseTimeoutMs { get; init; } = 200;

    /// <summary>
    /// Maximum burst size for an endpoint.
    /// </summary>
    public int MaxBurstPerEndpoint { get; init; } = 2;

    /// <summary>
    /// Response timeout in milliseconds (how long to wait for radio response).
    /// </summary>
    [Obsolete("Use ResponseTimeoutMs instead")]
    public int RxTimeoutMs { get; init; } = 200;
    
    /// <summary>
    /// Enables response caching for query commands (meter levels, etc).
    /// RECOMMENDED for high-bandwidth scenarios.
    /// Default is true.
    /// </summary>
    public bool EnableCache { get; init; } = true;
    
    /// <summary>
    /// Cache entry time-to-live in milliseconds.
    /// Cached responses older than this will expire and trigger a fresh radio query.
    /// Default is 100ms.
    /// </summary>
    public int CacheTtlMs { get; init; } = 100;
    
    /// <summary>
    /// Maximum number of entries in the cache.
    /// Default is 100 entries.
    /// </summary>
    public int MaxCacheEntries { get; init; } = 100;
}
