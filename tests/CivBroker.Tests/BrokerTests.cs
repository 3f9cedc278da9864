using System.Diagnostics;
using CivBroker.GUI;

namespace CivBroker.Tests;

/// <summary>
/// The broker's jobs, through BrokerHost as START builds it, on pty pairs with the radio stand-in
/// (address 0x94) on the radio's far end. Client n sends from address 0xE0 + n - 1.
/// </summary>
public class BrokerTests
{
    /// <summary>
    /// The frequency read, which has no data bytes.
    /// </summary>
    internal static readonly byte[] ReadFrequency = Civ.Frame(0x94, 0xE0, 0x03);
    private static readonly byte[] ReadLevel = Civ.Frame(0x94, 0xE0, 0x14, 0x01);

    internal static ClientConfiguration Client(int weight = 1, bool spectrum = false) =>
        new() { Weight = weight, ForwardSpectrum = spectrum };

    [Fact]
    public void ACommandsEchoAndReplyGoToTheAskingClientOnly()
    {
        using var bench = new Bench(2);
        using var host = new BrokerHost(bench.Config(Client(), Client()));
        using var asking = bench.Client(1);
        using var other = bench.Client(2);

        asking.Send(ReadFrequency);

        // The client gets two frames: the bus echo of its own query and the reply addressed to
        // 0xE0.
        Assert.Equal(Civ.Hex(ReadFrequency, Civ.Frame(0xE0, 0x94, 0x03, 0x00, 0x40, 0x07, 0x14, 0x00)), Civ.Hex(asking.WaitFor(2).ToArray()));
        // The pause gives a misrouted frame time to arrive before the other client is checked.
        Thread.Sleep(200);
        Assert.Empty(other.Frames());
        Assert.Equal(2, asking.Frames().Count);
    }

    [Fact]
    public void ClientsSendingAtOnceGetTheirOwnAnswersAndHigherPriorityGetsMoreTurns()
    {
        using var bench = new Bench(2);
        var config = bench.Config(Client(weight: 3), Client(weight: 1));
        // With the cache off, every read goes to the radio, so both clients compete for the
        // scheduler's turns.
        config.EnableCache = false;
        using var host = new BrokerHost(config);
        using var high = bench.Client(1);
        using var low = bench.Client(2);
        var levels = Enumerable.Range(1, 8).Select(n => (byte)n).ToArray();

        // Each client sends eight level reads, sub-commands 1 to 8, at the same moment.
        Parallel.Invoke(
            () => high.Send(levels.Select(n => Civ.Frame(0x94, 0xE0, 0x14, n)).ToArray()),
            () => low.Send(levels.Select(n => Civ.Frame(0x94, 0xE1, 0x14, n)).ToArray()));

        foreach (var (client, address) in new[] { (high, (byte)0xE0), (low, (byte)0xE1) })
        {
            // 16 frames means eight echoes plus eight replies; filtering on the To byte keeps only
            // the replies, because the echoes are addressed to 0x94.
            var replies = client.WaitFor(16).Where(f => f[2] == address).ToList();
            // Byte 5 is the level sub-command, so each client gets exactly its own eight answers,
            // in any order.
            Assert.Equal(levels, replies.Select(f => f[5]).OrderBy(level => level));
            Assert.All(replies, f => Assert.Equal(new byte[] { 0x94, 0x14 }, f.Skip(3).Take(2)));
        }
        // Merges both clients' replies by arrival time into a list of whether each came from the
        // high-weight client.
        var turns = high.Timed().Where(f => f.Raw[2] == 0xE0).Select(f => (f.At, High: true))
            .Concat(low.Timed().Where(f => f.Raw[2] == 0xE1).Select(f => (f.At, High: false)))
            .OrderBy(f => f.At).Select(f => f.High).ToList();
        // An exact 3:1 split gives six of the first eight turns to the high-weight client; the
        // check asks for at least five.
        Assert.True(turns.Take(8).Count(h => h) >= 5, string.Join(",", turns));
    }

    [Fact]
    public void RepeatedQueriesAreAnsweredFromTheCacheUntilASetDropsIt()
    {
        using var bench = new Bench(2);
        using var host = new BrokerHost(bench.Config(Client(), Client()));
        using var first = bench.Client(1);
        using var second = bench.Client(2);

        first.Send(ReadLevel);
        // This first read goes to the radio and fills the cache.
        first.WaitFor(2);
        second.Send(Civ.Frame(0x94, 0xE1, 0x14, 0x01));
        // The second client gets a single frame: no echo, because the answer comes from the cache,
        // readdressed to 0xE1 with level 00 00.
        Assert.Equal(new[] { Civ.Frame(0xE1, 0x94, 0x14, 0x01, 0x00, 0x00) }, second.WaitFor(1));

        // Sets level 1 to the BCD bytes 01 28. Four frames are then two from the earlier read plus
        // the echo and the FB.
        first.Send(Civ.Frame(0x94, 0xE0, 0x14, 0x01, 0x01, 0x28));
        Assert.Contains(Civ.Hex(Civ.Frame(0xE0, 0x94, 0xFB))[0], Civ.Hex(first.WaitFor(4).ToArray()));
        second.Send(Civ.Frame(0x94, 0xE1, 0x14, 0x01));
        // After the set, the read reaches the radio again (echo plus reply 01 28), so the set
        // dropped the cached 0x14 answer. WaitFor(3) also counts the earlier cached reply.
        Assert.Equal(Civ.Hex(Civ.Frame(0xE1, 0x94, 0x14, 0x01, 0x00, 0x00), Civ.Frame(0x94, 0xE1, 0x14, 0x01), Civ.Frame(0xE1, 0x94, 0x14, 0x01, 0x01, 0x28)),
            Civ.Hex(second.WaitFor(3).ToArray()));

        var snapshot = host.GetTelemetry();
        // One cache hit. Three commands reached the radio: the first read, the set and the
        // re-read.
        Assert.Equal(1ul, snapshot.CacheHits);
        Assert.Equal(3, snapshot.TotalCommands);

        first.Send(ReadFrequency);
        // Frames 5 and 6 are the echo and reply of the frequency read, which is now cached.
        first.WaitFor(6);
        // Sets 7,100,000 Hz (BCD 00 00 10 07 00, low pair first). The echo, the FB and the 0x00
        // broadcast bring the total to nine.
        first.Send(Civ.Frame(0x94, 0xE0, 0x05, 0x00, 0x00, 0x10, 0x07, 0x00));
        first.WaitFor(9);
        first.Send(ReadFrequency);
        // The read returns the new frequency, so the set dropped the cached 0x03 answer.
        Assert.Contains(Civ.Hex(Civ.Frame(0xE0, 0x94, 0x03, 0x00, 0x00, 0x10, 0x07, 0x00))[0], Civ.Hex(first.WaitFor(11).ToArray()));
    }

    [Fact]
    public void WithTheCacheOffEveryQueryGoesToTheRadio()
    {
        using var bench = new Bench(1);
        var config = bench.Config(Client());
        config.EnableCache = false;
        using var host = new BrokerHost(config);
        using var client = bench.Client(1);

        client.Send(ReadFrequency);
        client.WaitFor(2);
        client.Send(ReadFrequency);

        var reply = Civ.Frame(0xE0, 0x94, 0x03, 0x00, 0x40, 0x07, 0x14, 0x00);
        // Both reads reach the radio, each giving an echo and a reply.
        Assert.Equal(Civ.Hex(ReadFrequency, reply, ReadFrequency, reply), Civ.Hex(client.WaitFor(4).ToArray()));
        Assert.Equal(0ul, host.GetTelemetry().CacheHits);
    }

    [Fact]
    public void AnUnansweredCommandTimesOutCountsAsAnErrorAndTheNextGoesOn()
    {
        using var bench = new Bench(1);
        var config = bench.Config(Client());
        // A short timeout keeps the wait to about 300 ms.
        config.ResponseTimeoutMs = 300;
        using var host = new BrokerHost(config);
        using var client = bench.Client(1);

        var watch = Stopwatch.StartNew();
        client.Send(Civ.Frame(0x98, 0xE0, 0x03), ReadFrequency);
        var frames = Civ.Hex(client.WaitFor(2).ToArray());

        // The answer cannot come before the 300 ms timeout has passed.
        Assert.True(watch.ElapsedMilliseconds >= 300, $"answered after {watch.ElapsedMilliseconds} ms");
        Assert.Contains(Civ.Hex(ReadFrequency)[0], frames);
        var snapshot = host.GetTelemetry();
        // The timeout counts once as a timeout and once as an error.
        Assert.Equal((1L, 1L, 1L), (snapshot.TotalTimeouts, snapshot.TotalErrors, snapshot.TotalCommands));
    }

    [Fact]
    public void UnsolicitedFramesReachEveryClientAndScopeFramesOnlyThoseThatWantThem()
    {
        using var bench = new Bench(2);
        // Only the second client asks for scope frames.
        using var host = new BrokerHost(bench.Config(Client(), Client(spectrum: true)));
        using var setter = bench.Client(1);
        using var scope = bench.Client(2);

        var set = Civ.Frame(0x94, 0xE0, 0x05, 0x00, 0x00, 0x10, 0x07, 0x00);
        setter.Send(set);

        var transceive = Civ.Frame(0x00, 0x94, 0x00, 0x00, 0x00, 0x10, 0x07, 0x00);
        Assert.Equal(Civ.Hex(set, Civ.Frame(0xE0, 0x94, 0xFB), transceive), Civ.Hex(setter.WaitFor(3).ToArray()));
        // The other client gets only the broadcast; it sees neither the echo nor the FB.
        Assert.Equal(transceive, scope.WaitFor(1).Single());
        Assert.Contains(scope.WaitFor(2, scope: true), f => f[4] == 0x27);
        // The client without spectrum forwarding gets no 0x27 frame even when scope frames are
        // included.
        Assert.DoesNotContain(setter.Frames(scope: true), f => f[4] == 0x27);
    }
}
