using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace CivBroker.Core;

/// <summary>
/// Health state of a TCP client endpoint.
/// </summary>
public enum EndpointHealthState
{
    /// <summary>
    /// Listener exists but no client has connected yet.
    /// </summary>
    WaitingForClient,

    /// <summary>
    /// Client is connected and healthy.
    /// </summary>
    Healthy,

    /// <summary>
    /// Client connection closed; listener still accepting new connections.
    /// </summary>
    Dead
}

/// <summary>
/// Sink interface for sending CI-V frames back to connected clients.
/// </summary>
public interface ICivFrameSink
{
    /// <summary>
    /// Sends a frame to the client (async, may block on slow clients).
    /// </summary>
    Task<bool> SendToClientAsync(CivFrame frame);

    /// <summary>
    /// Sends a frame to the client (fire-and-forget, never blocks, drops if client is slow).
    /// Returns immediately.
    /// </summary>
    void SendToClient(CivFrame frame);
}

/// <summary>
/// Represents a TCP client endpoint with independent queue and health monitoring.
/// Lock-free design: only one broker thread accesses mutable state.
/// </summary>
public sealed class EndpointContext
{
    private const int MaxQueueDepth = 1000;

    public required string Name { get; init; }
    public required int Weight { get; init; }
    public required bool ForwardSpectrum { get; init; }
    public int ClientTimeoutSeconds { get; init; }
    public ConcurrentQueue<CivFrame> Queue { get; } = new();
    public int Credit { get; set; }
    private int _queueSize;

    /// <summary>
    /// Currently active transaction for this endpoint.
    /// Only one transaction per endpoint at a time.
    /// </summary>
    private CivTransaction? _activeTransaction;

    /// <summary>
    /// Endpoint health state.
    /// </summary>
    private int _healthState;

    /// <summary>
    /// Timestamp of last data received from this client.
    /// DateTime.MinValue = no activity yet.
    /// </summary>
    private DateTime _lastClientActivity = DateTime.MinValue;

    private long _packetsRx;
    private long _packetsTx;

    public void RecordPacketRx() => Interlocked.Increment(ref _packetsRx);
    public void RecordPacketTx() => Interlocked.Increment(ref _packetsTx);
    public long PacketsRx => Interlocked.Read(ref _packetsRx);
    public long PacketsTx => Interlocked.Read(ref _packetsTx);

    /// <summary>
    /// Sink for sending data back to the client.
    /// </summary>
    public required ICivFrameSink Sink { get; init; }

    /// <summary>
    /// Gets the current health state, accounting for timeout-based death detection.
    /// </summary>
    public EndpointHealthState GetHealthState()
    {
        var state = (EndpointHealthState)Volatile.Read(ref _healthState);

        // Only check timeout if currently healthy and timeout is configured
        if (state == EndpointHealthState.Healthy &&
            ClientTimeoutSeconds > 0)
        {
            var timeSinceActivity = DateTime.UtcNow - _lastClientActivity;
            if (timeSinceActivity.TotalSeconds > ClientTimeoutSeconds)
            {
                // Transition to dead due to timeout
                Volatile.Write(ref _healthState, (int)EndpointHealthState.Dead);
                return EndpointHealthState.Dead;
            }
        }

        return state;
    }

    /// <summary>
    /// Records client activity (received data).
    /// Resets timeout counter and transitions to Healthy if needed.
    /// </summary>
    public void RecordClientActivity()
    {
        _lastClientActivity = DateTime.UtcNow;

        // Transition to healthy if not already healthy
        var currentState = (EndpointHealthState)Volatile.Read(ref _healthState);
        if (currentState != EndpointHealthState.Healthy)
        {
            Volatile.Write(ref _healthState, (int)EndpointHealthState.Healthy);
        }
    }

    /// <summary>
    /// Determines if this endpoint can receive data.
    /// </summary>
    public bool CanAcceptSpectrum()
    {
        // Only healthy clients that opted in can receive spectrum
        return ForwardSpectrum && GetHealthState() == EndpointHealthState.Healthy;
    }

    /// <summary>
    /// Determines if this endpoint can receive responses.
    /// </summary>
    public bool CanAcceptData()
    {
        // Only healthy clients can receive data
        // (WaitingForClient has no connection yet, Dead is closed)
        return GetHealthState() == EndpointHealthState.Healthy;
    }

    /// <summary>
    /// Returns time since last client activity, or TimeSpan.MaxValue if no activity yet.
    /// </summary>
    public TimeSpan TimeSinceLastActivity()
    {
        if (_lastClientActivity == DateTime.MinValue)
            return TimeSpan.MaxValue;

        return DateTime.UtcNow - _lastClientActivity;
    }

    /// <summary>
    /// Marks this endpoint as dead (called when client disconnects).
    /// Drains pending queue and sets health state.
    /// </summary>
    public void MarkAsDead()
    {
        Volatile.Write(ref _healthState, (int)EndpointHealthState.Dead);
        ClearQueue();
    }

    /// <summary>
    /// Gets the currently active transaction.
    /// Thread-safe because broker thread is the only writer.
    /// </summary>
    public CivTransaction? GetActiveTransaction()
    {
        return Volatile.Read(ref _activeTransaction);
    }

    /// <summary>
    /// Sets the current active transaction.
    /// Must be called from broker thread only.
    /// </summary>
    public void SetActiveTransaction(CivTransaction transaction)
    {
        Volatile.Write(ref _activeTransaction, transaction);
    }

    /// <summary>
    /// Clears the current transaction.
    /// Must be called from broker thread only.
    /// </summary>
    public CivTransaction? ClearActiveTransaction()
    {
        return Interlocked.Exchange(ref _activeTransaction, null);
    }

    [Obsolete("Use GetActiveTransaction/SetActiveTransaction/ClearActiveTransaction methods instead")]
    public CivTransaction? ActiveTransaction
    {
        get => GetActiveTransaction();
        set => SetActiveTransaction(value!);
    }

    /// <summary>
    /// Attempts to enqueue a frame, dropping spectrum frames if queue is saturated.
    /// </summary>
    public bool TryEnqueue(CivFrame frame, bool isSpectrum)
    {
        // Check if endpoint can receive data
        if (GetHealthState() != EndpointHealthState.Healthy)
            return false;

        // If queue is saturated and this is spectrum, drop the oldest frame if it is spectrum
        if (Volatile.Read(ref _queueSize) >= MaxQueueDepth)
        {
            if (isSpectrum)
            {
                // Drop oldest spectrum frame to make room (fresh data is more valuable); with a
                // control frame oldest, the new spectrum frame is refused instead
                int attempts = 0;
                for (; attempts < 10; attempts++)
                {
                    if (Queue.TryPeek(out var oldest) && CivProtocol.GetCommand(oldest) != 0x27)
                        return false;
                    if (Queue.TryDequeue(out _))
                    {
                        Interlocked.Decrement(ref _queueSize);
                        break;
                    }
                }
                if (attempts >= 10)
                    return false; // Queue somehow empty but size says full
            }
            else
            {
                // Never drop control frames - backpressure to sender
                return false;
            }
        }

        Queue.Enqueue(frame);
        Interlocked.Increment(ref _queueSize);
        return true;
    }

    /// <summary>
    /// Attempts to dequeue the next frame.
    /// </summary>
    public bool TryDequeue(out CivFrame frame)
    {
        if (Queue.TryDequeue(out frame!))
        {
            Interlocked.Decrement(ref _queueSize);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Gets the current queue depth (thread-safe).
    /// </summary>
    public int GetQueueDepth()
    {
        return Interlocked.CompareExchange(ref _queueSize, 0, 0);
    }

    /// <summary>
    /// Clears the endpoint queue (used when client is dead).
    /// </summary>
    public void ClearQueue()
    {
        while (Queue.TryDequeue(out _))
        {
            Interlocked.Decrement(ref _queueSize);
        }
    }
}
