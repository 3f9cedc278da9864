/*
 * Turns raw radio bytes from a serial endpoint into CI-V frames raised through FrameReceived, and
 * writes frames back as their raw bytes. After Dispose, incoming data is dropped, sends return
 * false and Open throws.
 */
using CivBroker.Core;

namespace CivBroker.Ports;

/// <summary>Radio-side port: raw CI-V bytes from / to the radio.</summary>
public sealed class RadioPort : IDisposable
{
    /// <summary>
    /// Each port owns its own parser, so radio bytes are never mixed with another port's stream.
    /// </summary>
    private readonly CivFrameParser _parser = new();
    private readonly ISerialEndpoint _serial;
    private bool _disposed;

    public RadioPort(ISerialEndpoint serial)
    {
        _serial = serial;
        _serial.DataReceived += OnData;
    }

    public event Action<CivFrame>? FrameReceived;

    private void OnData(ReadOnlyMemory<byte> data)
    {
        if (_disposed) return;
        foreach (var f in _parser.Push(data))
            FrameReceived?.Invoke(f);
    }

    public async Task<bool> SendAsync(CivFrame frame)
    {
        // A disposed port reports a failed send rather than writing to the disposed endpoint.
        if (_disposed) return false;
        return await _serial.WriteAsync(frame.Raw);
    }

    public void Open()
    {
        if (_disposed) throw new ObjectDisposedException(nameof(RadioPort));
        _serial.Open();
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _serial.Dispose();
    }
}
