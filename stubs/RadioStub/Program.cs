/*
 * Radio stand-in: a plain CI-V radio at address 0x94, for running the broker where no radio is at
 * hand. Start it on the far end of the radio's pty pair (stubs/standins.sh does). Each frame
 * addressed to it is first echoed back, as a CI-V bus does, then answered from the state it keeps
 * in memory: 0x03 reads the frequency (5 BCD bytes, low first); 0x05 sets it, answered with FB and
 * followed by the new frequency sent unsolicited to 0x00 as command 0x00 (transceive on); 0x14 xx
 * reads a level (2 BCD bytes) and 0x14 xx with two data bytes sets it (FB); anything else gets FA.
 * Frames addressed to another radio get no echo and no answer. Once a second it sends one scope
 * frame (command 0x27) to 0x00.
 */
using CivBroker.Core;
using CivBroker.Ports;

namespace CivBroker.RadioStub;

internal static class Program
{
    private const byte RadioAddress = 0x94;
    private const byte Broadcast = 0x00;

    private static readonly object Gate = new();
    private static readonly Dictionary<byte, long> Levels = new();
    private static readonly Random Noise = new();
    private static long _frequencyHz = 14_074_000;
    private static SerialPortAdapter _port = null!;

    private static void Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: mono RadioStub.exe PORT");
            Environment.Exit(2);
        }

        var parser = new CivFrameParser();
        _port = new SerialPortAdapter(args[0], 19200);
        _port.DataReceived += data =>
        {
            foreach (var frame in parser.Push(data))
                OnFrame(frame.Raw);
        };
        _port.Open();
        Console.WriteLine($"Radio stand-in at 0x{RadioAddress:X2} on {args[0]}");

        while (true)
        {
            Thread.Sleep(1000);
            var scope = new byte[16];
            scope[0] = 0x27;
            for (int i = 3; i < scope.Length; i++)
                scope[i] = (byte)Noise.Next(0, 0xA0);
            Send(Broadcast, scope);
        }
    }

    private static void OnFrame(byte[] raw)
    {
        if (raw.Length < 6 || raw[2] != RadioAddress)
            return;

        var from = raw[3];
        var command = raw[4];
        var data = raw.Skip(5).Take(raw.Length - 6).ToArray();

        lock (Gate)
        {
            Write(raw); // The bus echo.

            if (command == 0x03 && data.Length == 0)
            {
                Send(from, new byte[] { 0x03 }.Concat(ToBcd(_frequencyHz, 5)).ToArray());
            }
            else if (command == 0x05 && data.Length == 5)
            {
                _frequencyHz = FromBcd(data);
                Send(from, new byte[] { CivProtocol.Ack });
                Send(Broadcast, new byte[] { 0x00 }.Concat(ToBcd(_frequencyHz, 5)).ToArray());
            }
            else if (command == 0x14 && data.Length == 1)
            {
                Levels.TryGetValue(data[0], out var level);
                Send(from, new byte[] { 0x14, data[0] }.Concat(Enumerable.Reverse(ToBcd(level, 2))).ToArray());
            }
            else if (command == 0x14 && data.Length == 3)
            {
                Levels[data[0]] = FromBcd(data.Skip(1).Reverse().ToArray());
                Send(from, new byte[] { CivProtocol.Ack });
            }
            else
            {
                Send(from, new byte[] { CivProtocol.Nak });
            }
        }
    }

    private static void Send(byte to, byte[] body) =>
        Write(new byte[] { CivProtocol.Preamble, CivProtocol.Preamble, to, RadioAddress }
            .Concat(body).Concat(new[] { CivProtocol.Terminator }).ToArray());

    private static void Write(byte[] frame)
    {
        lock (Gate)
            _port.WriteAsync(frame).Wait();
    }

    /// <summary>BCD, two digits a byte, the lowest digits first.</summary>
    private static byte[] ToBcd(long value, int length)
    {
        var bytes = new byte[length];
        for (int i = 0; i < length; i++, value /= 100)
            bytes[i] = (byte)((value / 10 % 10) << 4 | value % 10);
        return bytes;
    }

    private static long FromBcd(byte[] bytes)
    {
        long value = 0;
        for (int i = bytes.Length - 1; i >= 0; i--)
            value = value * 100 + (bytes[i] >> 4) * 10 + (bytes[i] & 0x0F);
        return value;
    }
}
