/*
 * Exercises the protocol core with no ports: frame parsing, reply matching, frame validity, the
 * response cache, the weighted scheduler, endpoint health and queues, and telemetry. Query is a
 * frequency read from 0xE0 to 0x94 and Reply its answer; both are reused across tests. Endpoints
 * are built with a null sink and marked active, so they accept frames with nothing behind them.
 */
using CivBroker.Core;

namespace CivBroker.Tests;

/// <summary>The protocol core's rules that the broker's jobs rest on.</summary>
public class CoreRuleTests
{
    private static readonly byte[] Query = Civ.Frame(0x94, 0xE0, 0x03);
    private static readonly byte[] Reply = Civ.Frame(0xE0, 0x94, 0x03, 0x00, 0x40, 0x07, 0x14, 0x00);

    /// <summary>
    /// Returns the raw bytes of each complete frame this push yields.
    /// </summary>
    private static List<byte[]> Push(CivFrameParser parser, params byte[] bytes) =>
        parser.Push(bytes).Select(f => f.Raw).ToList();

    [Fact]
    public void ParserJoinsSplitFramesAndSplitsJoinedOnes()
    {
        var parser = new CivFrameParser();
        Assert.Empty(Push(parser, Query.Take(3).ToArray()));
        // Three bytes alone yield nothing. The rest of the query, joined with the reply, yields
        // both frames in order.
        Assert.Equal(new[] { Query, Reply }, Push(parser, Query.Skip(3).Concat(Reply).ToArray()));
    }

    [Fact]
    public void ParserDropsWhatComesBeforeAPreambleAndStartsAfreshWhenFull()
    {
        var parser = new CivFrameParser();
        // Junk before the first preamble, including a stray FD, is dropped without producing a
        // frame.
        Assert.Equal(new[] { Query, Reply }, Push(parser, new byte[] { 0x12, 0x00, 0xFD }.Concat(new byte[] { 0x55 }).Concat(Query).Concat(Reply).ToArray()));
        // 2100 filler bytes are more than the parser keeps; it starts afresh and still finds the
        // query after them.
        Assert.Equal(new[] { Query }, Push(parser, Enumerable.Repeat((byte)0x01, 2100).Concat(Query).ToArray()));

        Push(parser, 0xFE, 0xFE, 0x94);
        // Drops the half-read FE FE 94, so the reply that follows parses on its own.
        parser.Reset();
        Assert.Equal(new[] { Reply }, Push(parser, Reply));
    }

    [Fact]
    public void MatcherTakesTheReplyOrAnAckAndNotTheEchoOrOtherFrames()
    {
        var matches = CivProtocol.CreateMatcher(new CivFrame { Raw = Query });

        // A reply to the asker with the same command matches. So do FB and FA from the radio, even
        // when addressed to 0x00.
        Assert.True(matches(new CivFrame { Raw = Reply }));
        Assert.True(matches(Civ.Of(0x00, 0x94, 0xFB)));
        Assert.True(matches(Civ.Of(0xE0, 0x94, 0xFA)));
        // The echo of the query itself does not match, nor does a different command, a reply to
        // 0xE1 or a transceive frame.
        Assert.False(matches(new CivFrame { Raw = Query }));
        Assert.False(matches(Civ.Of(0xE0, 0x94, 0x04, 0x01)));
        Assert.False(matches(Civ.Of(0xE1, 0x94, 0x03, 0x00)));
        Assert.False(matches(Civ.Of(0x00, 0x94, 0x00, 0x00)));
        // A level read with sub-command 01 is not matched by a 0x14 reply that has no sub-command
        // byte.
        Assert.False(CivProtocol.CreateMatcher(Civ.Of(0x94, 0xE0, 0x14, 0x01))(Civ.Of(0xE0, 0x94, 0x14)));
        // A matcher built from a frame with no command byte accepts a scope frame from the radio.
        Assert.True(CivProtocol.CreateMatcher(new CivFrame { Raw = new byte[] { 0xFE, 0xFE, 0xFD } })(Civ.Of(0x00, 0x94, 0x27)));
    }

    [Fact]
    public void ValidFramesHaveBothPreamblesATerminatorAndAToFromAndCommand()
    {
        Assert.True(CivProtocol.IsValidFrame(Query));
        // The frame needs at least a command byte, a second FE and a final FD.
        Assert.False(CivProtocol.IsValidFrame(new byte[] { 0xFE, 0xFE, 0x94, 0xE0, 0xFD }));
        Assert.False(CivProtocol.IsValidFrame(new byte[] { 0xFE, 0x00, 0x94, 0xE0, 0x03, 0xFD }));
        Assert.False(CivProtocol.IsValidFrame(new byte[] { 0xFE, 0xFE, 0x94, 0xE0, 0x03, 0x00 }));
    }

    [Fact]
    public void CacheAnswersEachAskerAtItsOwnAddressPerPayloadUntilInvalidated()
    {
        using var cache = new CivResponseCache(TimeSpan.FromSeconds(10));
        cache.Set(new CivFrame { Raw = Query }, new CivFrame { Raw = Reply });
        cache.Set(Civ.Of(0x94, 0xE0, 0x14, 0x01), Civ.Of(0xE0, 0x94, 0x14, 0x01, 0x00, 0x12));
        // A set answered with FB, stored alongside two queries.
        cache.Set(Civ.Of(0x94, 0xE0, 0x05, 0x00), Civ.Of(0xE0, 0x94, 0xFB));

        Assert.True(cache.TryGet(Civ.Of(0x94, 0xE1, 0x03), out var answer));
        // A different asker, 0xE1, gets the cached reply readdressed to itself.
        Assert.Equal(Civ.Frame(0xE1, 0x94, 0x03, 0x00, 0x40, 0x07, 0x14, 0x00), answer!.Raw);
        // Level sub-command 02 misses, so the key includes the data bytes.
        Assert.False(cache.TryGet(Civ.Of(0x94, 0xE0, 0x14, 0x02), out _));
        // The set is not served from the cache.
        Assert.False(cache.TryGet(Civ.Of(0x94, 0xE0, 0x05, 0x00), out _));

        // Invalidating command 0x14 drops the level entry and keeps the frequency entry.
        cache.Invalidate(0x14);
        Assert.False(cache.TryGet(Civ.Of(0x94, 0xE0, 0x14, 0x01), out _));
        Assert.True(cache.TryGet(new CivFrame { Raw = Query }, out _));

        var stats = cache.GetStats();
        // Five lookups with two hits give a rate of 0.4. One entry remains, so the set's FB was
        // never stored.
        Assert.Equal((2ul, 5ul, 0.4, 1), (stats.TotalHits, stats.TotalRequests, stats.HitRate, stats.TotalEntries));
    }

    [Fact]
    public void CacheEntriesExpireAndTheLeastRecentlyUsedGoFirst()
    {
        using var cache = new CivResponseCache(TimeSpan.FromMilliseconds(200), maxEntries: 2);
        CivFrame Read(byte level) => Civ.Of(0x94, 0xE0, 0x14, level);
        cache.Set(Read(1), Civ.Of(0xE0, 0x94, 0x14, 0x01, 0x00, 0x01));
        Thread.Sleep(5);
        cache.Set(Read(2), Civ.Of(0xE0, 0x94, 0x14, 0x02, 0x00, 0x02));
        Thread.Sleep(5);
        // Reading level 1 makes level 2 the least recently used, so adding level 3 to the
        // two-entry cache evicts level 2.
        Assert.True(cache.TryGet(Read(1), out _));
        cache.Set(Read(3), Civ.Of(0xE0, 0x94, 0x14, 0x03, 0x00, 0x03));

        Assert.True(cache.TryGet(Read(1), out _));
        Assert.False(cache.TryGet(Read(2), out _));
        Assert.True(cache.TryGet(Read(3), out _));
        // 300 ms is past the 200 ms TTL, so level 3 has expired.
        Thread.Sleep(300);
        Assert.False(cache.TryGet(Read(3), out _));
    }

    private static EndpointContext Endpoint(string name, int weight = 1, int queued = 0, bool spectrum = false)
    {
        var endpoint = new EndpointContext { Name = name, Weight = weight, ForwardSpectrum = spectrum, Sink = null! };
        // Without this activity, TryEnqueue refuses the frames, as the health test shows.
        endpoint.RecordClientActivity();
        for (int i = 0; i < queued; i++)
            endpoint.TryEnqueue(new CivFrame { Raw = Query }, false);
        return endpoint;
    }

    /// <summary>
    /// One character per SelectNext call: the chosen endpoint's name, or "-" when it returns null.
    /// </summary>
    private static string Turns(ICivScheduler scheduler, IReadOnlyList<EndpointContext> endpoints, int count) =>
        string.Concat(Enumerable.Range(0, count).Select(_ => scheduler.SelectNext(endpoints)?.Name ?? "-"));

    [Fact]
    public void SchedulerGivesEachClientAsManyTurnsAsItsWeightPerCycle()
    {
        var scheduler = new WeightedRoundRobinScheduler();
        // Weight 2 against 1 gives AAB each cycle.
        Assert.Equal("AABAAB", Turns(scheduler, new[] { Endpoint("A", 2, 10), Endpoint("B", 1, 10) }, 6));
        // The same scheduler with new endpoints of equal weight alternates, starting with A.
        Assert.Equal("ABAB", Turns(scheduler, new[] { Endpoint("A", 1, 10), Endpoint("B", 1, 10) }, 4));
    }

    [Fact]
    public void SchedulerSkipsEmptyQueuesAndReturnsNothingWhenAllAreEmpty()
    {
        var scheduler = new WeightedRoundRobinScheduler();
        // A has weight 3 but an empty queue, so every turn goes to B.
        Assert.Equal("BBB", Turns(scheduler, new[] { Endpoint("A", 3), Endpoint("B", 1, 10) }, 3));
        // With every queue empty, SelectNext returns null.
        Assert.Equal("--", Turns(scheduler, new[] { Endpoint("A"), Endpoint("B") }, 2));
    }

    [Fact]
    public void EndpointIsHealthyFromItsFirstFrameUntilItFallsSilentOrDies()
    {
        var endpoint = new EndpointContext { Name = "A", Weight = 1, ForwardSpectrum = true, ClientTimeoutSeconds = 1, Sink = null! };
        Assert.Equal(EndpointHealthState.WaitingForClient, endpoint.GetHealthState());
        // Before any activity the endpoint is WaitingForClient and refuses frames.
        Assert.False(endpoint.TryEnqueue(new CivFrame { Raw = Query }, false));

        endpoint.RecordClientActivity();
        Assert.True(endpoint.CanAcceptData());
        Assert.True(endpoint.CanAcceptSpectrum());
        // 1.1 s of silence is past the one-second client timeout, so the endpoint reads as Dead.
        Thread.Sleep(1100);
        Assert.Equal(EndpointHealthState.Dead, endpoint.GetHealthState());

        endpoint.RecordClientActivity();
        Assert.True(endpoint.TryEnqueue(new CivFrame { Raw = Query }, false));
        // MarkAsDead also empties the queue, so the depth drops to 0.
        endpoint.MarkAsDead();
        Assert.Equal((EndpointHealthState.Dead, 0), (endpoint.GetHealthState(), endpoint.GetQueueDepth()));
        // An endpoint made without ForwardSpectrum refuses spectrum frames.
        Assert.False(Endpoint("B").CanAcceptSpectrum());
    }

    [Fact]
    public void AFullQueueRefusesControlFramesAndDropsAnOldestSpectrumFrameForANewOne()
    {
        var endpoint = Endpoint("A");
        var oldest = Civ.Of(0x94, 0xE0, 0x27, 0x10, 0x00);
        var newest = Civ.Of(0x94, 0xE0, 0x27, 0x10, 0x01);
        endpoint.TryEnqueue(oldest, true);
        // One spectrum frame plus 999 control frames fill the queue to its 1000 frames.
        for (int i = 0; i < 999; i++)
            endpoint.TryEnqueue(new CivFrame { Raw = Query }, false);

        // A control frame is refused when the queue is full.
        Assert.False(endpoint.TryEnqueue(new CivFrame { Raw = Reply }, false));
        // A new spectrum frame is taken by dropping the oldest spectrum frame. The next one is
        // then refused, with newest the only spectrum frame queued.
        Assert.True(endpoint.TryEnqueue(newest, true));
        Assert.False(endpoint.TryEnqueue(oldest, true));

        Assert.Equal(1000, endpoint.GetQueueDepth());
        var frames = new List<CivFrame>();
        while (endpoint.TryDequeue(out var frame))
            frames.Add(frame);
        // Draining gives 999 queries with newest last, and leaves the queue empty.
        Assert.Equal((999, newest, 0), (frames.Count(f => f.Raw[4] == 0x03), frames.Last(), endpoint.GetQueueDepth()));
    }

    [Fact]
    public void TelemetryAveragesLatencyCountsErrorsAndReportsEachEndpoint()
    {
        var telemetry = new BrokerTelemetry();
        // With no commands recorded, the rate is 0 rather than a division by zero.
        Assert.Equal(0.0, telemetry.GetCommandsPerSecond());
        telemetry.RecordCommand(10);
        telemetry.RecordCommand(30);
        telemetry.RecordCommand(20);
        // One timeout and one write failure give two errors against three commands, an error rate
        // of 2/3.
        telemetry.RecordTimeout();
        telemetry.RecordWriteFailure();
        var endpoint = Endpoint("A", queued: 2);
        endpoint.RecordPacketRx();
        endpoint.RecordPacketTx();
        endpoint.RecordPacketTx();

        // 1 hit out of 4 requests gives 3 misses and 25 percent of traffic saved.
        var snapshot = telemetry.GetSnapshot(new CacheStats { TotalHits = 1, TotalRequests = 4, HitRate = 0.25 }, new[] { endpoint });

        // Latencies 10, 30 and 20 give an average of 20 and a peak of 30.
        Assert.Equal((20.0, 30.0, 20.0), (snapshot.AverageLatencyMs, snapshot.PeakLatencyMs, snapshot.AverageLatencyMsAllTime));
        Assert.Equal((3L, 1L, 1L, 2L), (snapshot.TotalCommands, snapshot.TotalTimeouts, snapshot.TotalWriteFailures, snapshot.TotalErrors));
        Assert.Equal(2 / 3.0, snapshot.ErrorRate, 6);
        // All three commands fall within the current second, so both the rate and the peak are 3.
        Assert.Equal((3.0, 3.0), (snapshot.CommandsPerSecond, snapshot.PeakCommandsPerSecond));
        Assert.Equal((1ul, 3ul, 25.0), (snapshot.CacheHits, snapshot.CacheMisses, snapshot.TrafficSavedPercent));
        var stats = snapshot.EndpointStats.Single();
        // Reports the endpoint's two queued frames, one received and two sent packets, and its
        // Healthy state.
        Assert.Equal(("A", 2, EndpointHealthState.Healthy, 1L, 2L), (stats.Name, stats.QueueDepth, stats.HealthState, stats.PacketsRx, stats.PacketsTx));
    }
}
