using CivBroker.Core;
using CivBroker.Ports;
using System.Collections.Concurrent;

namespace CivBroker.Broker;

public sealed class CivBroker : IDisposable
{
    private readonly bool _enableCaching;
    private readonly RadioPort _radio;
    private readonly List<EndpointContext> _endpoints;
    private readonly ICivScheduler _scheduler;
    private readonly BrokerOptions _options;
    private readonly CivResponseCache _cache;
    private readonly BrokerTelemetry _telemetry = new BrokerTelemetry();

    /// <summary>
    /// Max count is 1, so at most one wake-up is stored. _signalPending skips Release while a
    /// release is outstanding; the loop resets it just before it takes a stored wake-up, so a
    /// Release in between finds the count full, and that wake-up is already stored.
    /// </summary>
    private readonly SemaphoreSlim _workSignal = new SemaphoreSlim(0, 1);
    private volatile bool _disposed;
    /// <summary>
    /// Prevents multiple thread pool threads from piling up waiting on the same semaphore.
    /// Only one continuation can be pending at a time.
    /// </summary>
    private volatile int _signalPending; // 0 = no pending signal, 1 = signal pending

    public BrokerTelemetry Telemetry => _telemetry;
    
    /// <summary>
    /// The single endpoint that currently owns the radio transaction.
    /// Null when no transaction is in flight.
    /// </summary>
    private EndpointContext? _activeEndpoint;

    public CivBroker(
        RadioPort radio,
        IEnumerable<EndpointContext> endpoints,
        ICivScheduler scheduler,
        BrokerOptions options)
    {
        _radio = radio;
        // The endpoint list is copied once, so endpoints added to the source later are never
        // scheduled or broadcast to.
        _endpoints = endpoints.ToList();
        _scheduler = scheduler;
        _options = options;
        _enableCaching = options.EnableCache;
        _cache = new CivResponseCache(TimeSpan.FromMilliseconds(options.CacheTtlMs), options.MaxCacheEntries);

        _radio.FrameReceived += OnRadioFrame;
    }

    public void Enqueue(EndpointContext endpoint, CivFrame frame)
    {
        // After Dispose, new frames are ignored.
        if (_disposed)
            return;
        
        var isSpectrum = IsSpectrumFrame(frame);
        // A frame the endpoint refuses is dropped with no wake-up.
        if (!endpoint.TryEnqueue(frame, isSpectrum))
            return;

        SignalWork();
    }

    private void SignalWork()
    {
        if (_disposed)
            return;
        
        // Only release the semaphore if no signal is already pending.
        // Interlocked.CompareExchange: if _signalPending == 0, set it to 1 and release.
        // If already 1, skip — a release is already outstanding.
        if (Interlocked.CompareExchange(ref _signalPending, 1, 0) == 0)
        {
            try { _workSignal.Release(); }
            catch (ObjectDisposedException) { }
            catch (SemaphoreFullException) { }
        }
    }

    private void OnRadioFrame(CivFrame frame)
    {
        if (_disposed)
            return;
        
        // Read the volatile field once into a local — avoids multiple CPU barrier instructions
        var active = Volatile.Read(ref _activeEndpoint);
        // The transaction is read once as well, so the echo check and the response check both use
        // the same transaction.
        var tx = active?.GetActiveTransaction();
        
        if (active != null && tx != null)
        {
            // We have an active transaction - check if this is the response
            
            // Check if this is the echo of our request
            if (frame.Raw.Length == tx.Request.Raw.Length && 
                frame.Raw.SequenceEqual(tx.Request.Raw))
            {
                // The radio echo is forwarded only once per transaction. Repeats of the same bytes
                // are swallowed and never reach the response matcher.
                if (!tx.EchoReceived)
                {
                    tx.EchoReceived = true;

                    // Forward the echo — the client waits for the radio to echo its
                    // command before sending the actual data response.
                    active.Sink.SendToClient(frame);
                    active.RecordPacketTx();
                }
                return;
            }

            // Check if response matches
            var matches = tx.MatchResponse(frame);
            if (matches)
            {
                // Mark transaction complete
                tx.CompletedUtc = DateTime.UtcNow;
                // The duration covers the time from creation of the transaction up to the matching
                // response, echo wait included.
                var durationMs = tx.Duration.TotalMilliseconds;
                _telemetry.RecordCommand(durationMs);
                
                // Forward response to endpoint
                active.Sink.SendToClient(frame);
                active.RecordPacketTx();

                // Cache the response for query commands
                if (_enableCaching && IsQueryCommand(tx.Request))
                {
                    // Only query replies are cached, keyed by the request frame, so an identical
                    // later request can be answered from the cache.
                    _cache.Set(tx.Request, frame);
                }
                
                // Invalidate cache if command modified state
                if (_enableCaching && IsSetCommand(tx.Request))
                {
                    // A set command drops cached replies for its command byte, and a frequency or
                    // mode set those of the read of that value, so a following read returns the new
                    // value from the radio.
                    var cmd = CivProtocol.GetCommand(tx.Request);
                    if (cmd.HasValue)
                    {
                        _cache.Invalidate(cmd.Value);
                        _cache.Invalidate(ReadCommandOf(cmd.Value));
                    }
                }
                
                // Complete the transaction
                tx.Completion.TrySetResult(frame);
                
                // Clear active endpoint atomically.
                // Only clear if this endpoint still owns the slot — the timeout handler
                // in the drain loop might have already cleared it and assigned a new one.
                if (active.ClearActiveTransaction() != null)
                {
                    // CompareExchange clears the slot only while it still holds this endpoint, so
                    // an endpoint assigned by the drain loop meanwhile is kept. SignalWork then
                    // wakes the loop to send the next queued frame without waiting for the
                    // deadline.
                    Interlocked.CompareExchange(ref _activeEndpoint, null, active);
                    SignalWork();
                }
                return;
            }
        }

        // Not a response to pending request — it's an unsolicited broadcast from the radio.
        // Transceive/receive commands (spectrum scope, meters, etc.) are forwarded
        // to the endpoints; spectrum frames only to those with ForwardSpectrum=true.
        if (IsTransceiveFrame(frame))
        {
            // Non-spectrum broadcasts go to every endpoint. Spectrum frames go only to endpoints
            // with ForwardSpectrum.
            var isSpectrum = IsSpectrumFrame(frame);
            BroadcastToClients(frame, isSpectrum);
            
            // Invalidate cache for non-spectrum data updates
            if (_enableCaching && !isSpectrum)
            {
                var cmd = CivProtocol.GetCommand(frame);
                // A broadcast that reports changed state drops the cached reply for that command
                // byte, and a new frequency or mode that of the read of that value.
                if (cmd.HasValue && IsDataChangeCommand(cmd.Value))
                {
                    _cache.Invalidate(cmd.Value);
                    _cache.Invalidate(ReadCommandOf(cmd.Value));
                }
            }
        }
    }

    private void BroadcastToClients(CivFrame frame, bool isSpectrum)
    {
        foreach (var endpoint in _endpoints)
        {
            if (isSpectrum && !endpoint.ForwardSpectrum)
                continue;

            // A failing endpoint is skipped so the remaining endpoints still get the frame.
            try
            {
                endpoint.Sink.SendToClient(frame);
                endpoint.RecordPacketTx();
            }
            catch (Exception)
            {
                // Never crash the broker for one endpoint
            }
        }
    }

    private bool IsSpectrumFrame(CivFrame frame)
    {
        // Spectrum frames have command 0x27 at position 4
        // Format: fE fE 00 E0 27 00 ...
        return frame.Raw.Length >= 5 && frame.Raw[4] == 0x27;
    }

    /// <summary>
    /// Identifies all Transceive (receive command) frames from the radio.
    /// These are unsolicited broadcasts that clients expect when ForwardSpectrum is enabled.
    /// Includes spectrum (0x27) and non-spectrum frames like band edges, frequency, mode, etc.
    /// </summary>
    private bool IsTransceiveFrame(CivFrame frame)
    {
        // Minimum frame size: fE fE 00 E0 CMD
        if (frame.Raw.Length < 6)
            return false;
        
        var toAddr = frame.Raw[2];   // Receiver address
        var cmd = frame.Raw[4];      // Command byte

        // Spectrum scope is always forwarded (ForwardSpectrum checked in BroadcastToClients)
        if (cmd == 0x27)
            return true;
        
        // Check if it's a Transceive frame (addressed to 0x00, 0xE0 or 0xFF)
        if (toAddr != 0x00 && toAddr != 0xE0 && toAddr != 0xFF)
            return false;
        
        // Check if command is one of the known Transceive/receive commands
        return cmd switch
        {
            0x00 => true,               // Band edges / sweep range
            0x01 => true,               // Memory recall response
            0x03 => true,               // Current frequency response
            0x04 => true,               // Current mode response
            0x05 => true,               // Debug/diagnostic frames
            0x06 => true,               // Network/firmware frames
            0x0F => true,               // Split status
            0x1A => true,               // Band stacking / misc broadcast (00 14 0F ...)
            0x1C => true,               // Transmit status broadcast
            _ => false
        };
    }
    
    /// <summary>
    /// Identifies commands that modify radio state and require cache invalidation.
    /// </summary>
    private bool IsDataChangeCommand(byte cmd)
    {
        // The first two lists use the same command bytes, so any broadcast counted as transceive,
        // other than spectrum, also invalidates the cache.
        return cmd switch
        {
            0x00 => true,               // Write VFO A/B frequency
            0x01 => true,               // Write VFO A/B mode + filter
            0x03 => true,               // Write frequency
            0x04 => true,               // Write mode + filter
            0x05 => true,               // Write VFO frequency
            0x06 => true,               // Write VFO mode + filter
            0x0F => true,               // VFO exchange
            0x1A => true,               // Band stacking / misc broadcast from radio
            0x1C => true,               // Transmit status broadcast
            _ => false
        };
    }

    /// <summary>
    /// The read command whose cached reply a frequency or mode set or broadcast makes stale;
    /// any other command maps to itself.
    /// </summary>
    private static byte ReadCommandOf(byte cmd) => cmd switch
    {
        0x00 or 0x05 => 0x03,           // Frequency → read frequency
        0x01 or 0x06 => 0x04,           // Mode → read mode
        _ => cmd
    };

    /// <summary>
    /// Main scheduling loop. Event-driven: waits for work signals or response deadlines.
    /// CPU idle when no work pending — no busy-spin.
    /// </summary>
    public async Task RunAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested && !_disposed)
        {
            try
            {
                {
                    // If we have an active transaction, wait for response or timeout
                    var active = Volatile.Read(ref _activeEndpoint);
                    if (active != null)
                    {
                        var tx = active.GetActiveTransaction();
                        if (tx != null)
                        {
                            // The deadline is set at creation from ResponseTimeoutMs. With the
                            // default 200 a transaction made at t=0 times out at t=200ms. At
                            // t=150ms the wait below is at most 50ms.
                            var timeLeft = tx.DeadlineUtc - DateTime.UtcNow;
                            if (timeLeft <= TimeSpan.Zero)
                            {
                                _telemetry.RecordTimeout();
                                
                                // If this was a query command, invalidate cache (response never came)
                                if (_enableCaching)
                                {
                                    var cmd = CivProtocol.GetCommand(tx.Request);
                                    if (cmd.HasValue)
                                    {
                                        // Any cached entry for this command is dropped on timeout,
                                        // so the next query goes to the radio again.
                                        _cache.Invalidate(cmd.Value);
                                    }
                                }
                                
                                tx.Completion.TrySetException(new TimeoutException("CI-V response timeout"));

                                // Only clear if this endpoint still owns the slot
                                if (active.ClearActiveTransaction() != null)
                                {
                                    Interlocked.CompareExchange(ref _activeEndpoint, null, active);
                                }
                                // Loops back with no active endpoint, so the drain step runs next.
                                continue; // Check next endpoint
                            }
                            else
                            {
                                // Wait for response or timeout
                                try
                                {
                                    // The pending flag is reset before waiting so that a
                                    // SignalWork call made during the wait can release the
                                    // semaphore and wake this loop early. Without the reset, every
                                    // later signal would be skipped and the loop would only wake
                                    // at the deadline.
                                    Volatile.Write(ref _signalPending, 0);
                                    await _workSignal.WaitAsync(timeLeft, ct);
                                }
                                catch (OperationCanceledException) { }
                                catch (ObjectDisposedException) { break; }

                                continue; // Re-check after wake or timeout
                            }
                        }
                        else
                        {
                            // No transaction but endpoint exists - clear it
                            Interlocked.CompareExchange(ref _activeEndpoint, null, active);
                            continue;
                        }
                    }

                    // No active transaction — drain all endpoint queues before sleeping
                    var drained = false;
                    EndpointContext? ep;
                    while ((ep = _scheduler.SelectNext(_endpoints)) is not null)
                    {
                        // If the chosen endpoint has nothing to dequeue, draining stops for this
                        // pass, and the loop sleeps below.
                        if (!ep.TryDequeue(out var frame)) break;

                        // Check cache first
                        if (_enableCaching && IsQueryCommand(frame) && _cache.TryGet(frame, out var cachedResponse))
                        {
                            ep.Sink.SendToClient(cachedResponse);
                            ep.RecordPacketTx();
                            continue;
                        }

                        // Create transaction and store it in the endpoint
                        var txCompletion = new TaskCompletionSource<CivFrame>(TaskCreationOptions.RunContinuationsAsynchronously);
                        var newTx = new CivTransaction
                        {
                            Request = frame,
                            Completion = txCompletion,
                            DeadlineUtc = DateTime.UtcNow.AddMilliseconds(_options.ResponseTimeoutMs),
                            MatchResponse = CivProtocol.CreateMatcher(frame)
                        };

                        ep.SetActiveTransaction(newTx);
                        // The endpoint is published as active before the write so that an echo or
                        // reply arriving while SendAsync is still pending finds the transaction in
                        // OnRadioFrame instead of being treated as a broadcast.
                        Interlocked.Exchange(ref _activeEndpoint, ep);

                        if (!await _radio.SendAsync(frame))
                        {
                            _telemetry.RecordWriteFailure();
                            newTx.Completion.TrySetException(new IOException("Failed to write to radio port"));

                            // A failed write completes the transaction with an IOException and
                            // frees the slot at once, so later frames are not held up until the
                            // timeout.
                            if (ep.ClearActiveTransaction() != null)
                                Interlocked.CompareExchange(ref _activeEndpoint, null, ep);
                        }
                        else if (_enableCaching && IsQueryCommand(frame))
                        {
                            // Will cache when response arrives
                        }

                        drained = true;
                        // Only one frame is sent to the radio per pass. The next pass waits for
                        // its response or deadline before anything else is sent.
                        break; // One transaction per loop iteration — process response before next frame
                    }

                    if (!drained)
                    {
                        // All queues empty — sleep until OnRadioFrame signals a response,
                        // or until a new frame is enqueued via SignalWork()
                        Volatile.Write(ref _signalPending, 0);
                        // The 50ms timeout wakes the loop even if no signal arrives.
                        await _workSignal.WaitAsync(50, ct); // 50 ms max sleep (fallback)
                    }
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (ObjectDisposedException)
            {
                break; // Semaphore was disposed, stop the scheduler loop.
            }
            catch (Exception)
            {
                // Don't crash the broker:
                // frame processing errors should not kill the scheduler loop
            }
        }
    }

    public TelemetrySnapshot GetTelemetrySnapshot()
    {
        var cacheStats = _cache.GetStats();
        return _telemetry.GetSnapshot(cacheStats, _endpoints);
    }

    private bool IsQueryCommand(CivFrame frame)
    {
        if (frame.Raw.Length < 6)
            return false;

        var cmd = frame.Raw[4];
        
        // The command byte is at index 4, after FE FE, destination and source.
        return cmd switch
        {
            0x03 => true,               // Read frequency
            0x04 => true,               // Read mode
            0x0F => true,               // Read split status
            0x14 => IsQuerySubCommand(frame, 5),  // Meter levels: only queries
            0x15 => true,               // General queries (meter level 0x02, 0x11, 0x12)
            0x19 => true,               // Read transceiver ID
            0x1A => IsQuerySubCommand(frame, 5),  // Band stacking / misc: only queries
            0x25 => true,               // Read VFO frequency
            0x26 => true,               // Read VFO mode
            0x1C => false,              // Transmit status — never cached
            _ => false
        };
    }

    private bool IsSetCommand(CivFrame frame)
    {
        if (frame.Raw.Length < 6)
            return false;

        var cmd = frame.Raw[4];
        
        return cmd switch
        {
            0x00 => true,               // Write VFO A/B frequency
            0x01 => true,               // Write VFO A/B mode + filter
            0x05 => true,               // Write frequency
            0x06 => true,               // Write mode + filter
            0x07 => true,               // Transfer VFO (mode only)
            0x0E => true,               // Split mode
            0x14 => !IsQuerySubCommand(frame, 5),  // Meter levels: only actual sets (> query frame size)
            0x1A => !IsQuerySubCommand(frame, 5),  // Band stacking / misc: only actual sets
            _ => false
        };
    }
    
    /// <summary>
    /// Checks if this is a "query-only" frame (request without data value).
    /// Query frames are minimal: FE FE [DEST] [SRC] [CMD], nothing else.
    /// Set frames include a value (data) after the command byte.
    /// Based on CI-V Transceive Addressing protocol.
    /// </summary>
    private bool IsQuerySubCommand(CivFrame frame, int subCmdIndex)
    {
        // Query frames are minimal: FE FE [DEST] [SRC] [CMD] FD
        // They have no value/data, so total length is just command + terminator
        // Set frames have: FE FE [DEST] [SRC] [CMD] [DATA...] FD
        // 
        // Check: if frame is short enough (only has command + terminator),
        // it's a query. If longer, it's a set.
        //
        // subCmdIndex should point to where the command byte is expected.
        // If frame is exactly at subCmdIndex + 2 (command + FD), it's query-only.
        return frame.Raw.Length <= subCmdIndex + 2;
    }

    public void Dispose()
    {
        if (_disposed)
            return;
            
        // The flag is set before the semaphore is disposed, so SignalWork returns early. The
        // loop's pending wait ends with ObjectDisposedException, which stops it.
        _disposed = true;
        _radio.FrameReceived -= OnRadioFrame;
        _workSignal?.Dispose();
        _cache?.Clear();
    }
}
