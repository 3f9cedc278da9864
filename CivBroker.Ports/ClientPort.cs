using CivBroker.Core;

namespace CivBroker.Ports;

/// <summary>
/// CI-V client-side port (the endpoint that talks to exactly one client).
/// </summary>
public sealed class ClientPort : ICivFrameSink, IDisposable
{
    private readonly CivFrameParser _parser = new();
    private readonly ISerialEndpoint _serial;
    private bool _disposed;

    public ClientPort(ISerialEndpoint serial)
    {
        _serial = serial;
        _serial.DataReceived += OnData;
    }

    public event Action<CivFrame>? FrameReady;

    private void OnData(ReadOnlyMemory<byte> data)
    {
        if (_disposed) return;
        foreach (var f in _parser.Push(data))
            FrameReady?.Invoke(f);
    }

    /// <summary>Send to the real client.</summary>
    public async Task<bool> SendToClientAsync(CivFrame frame)
    {
        if (_disposed) return false;
        return await _serial.WriteAsync(frame.Raw);
    }

    /// <summary>Fire and forget; lets the caller drop exceptions safely.</summary>
    public void SendToClient(CivFrame frame)
    {
        if (_disposed) return;
        _ = Task.Run(async () =>
        {
            try { await SendToClientAsync(frame); }
            catch { }
        });
    }

    /// <summary>Open the serial port. Throws on failure.</summary>
    public void Open()
    {
        if (_disposed) throw new ObjectDisposedException(nameof(ClientPort));
        _serial.Open();
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _serial.Dispose();
    }
}
