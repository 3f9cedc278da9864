/*
 * Adapts System.IO.Ports.SerialPort to ISerialEndpoint. Each DataReceived event reads whatever
 * bytes are buffered and forwards them as one chunk. Writes run on the thread pool and report any
 * failure as false instead of throwing.
 */
using System.IO.Ports;

namespace CivBroker.Ports;

/// <summary>
/// Wraps <see cref="SerialPort"/> behind a transport-agnostic interface.
/// </summary>
public sealed class SerialPortAdapter : ISerialEndpoint, IDisposable
{
    private readonly SerialPort _port;
    /// <summary>
    /// Used for both the write and the read timeout.
    /// </summary>
    private const int WriteTimeoutMs = 50;

    public SerialPortAdapter(string portName, int baudRate)
    {
        _port = new SerialPort(portName, baudRate)
        {
            WriteTimeout = WriteTimeoutMs,
            ReadTimeout = WriteTimeoutMs,
        };
        // This handler runs on the SerialPort event thread, so read errors are swallowed there.
        _port.DataReceived += (_, _) =>
        {
            try
            {
                var buf = new byte[_port.BytesToRead];
                // Read may return fewer bytes than requested, so only the first read bytes are
                // forwarded.
                var read = _port.Read(buf, 0, buf.Length);
                DataReceived?.Invoke(buf.AsMemory(0, read));
            }
            catch { }
        };
    }

    public event Action<ReadOnlyMemory<byte>>? DataReceived;

    public void Open() => _port.Open();

    /// <summary>Write non-blocking-ish. Returns false if the write times out.</summary>
    public async Task<bool> WriteAsync(byte[] data)
    {
        try
        {
            // The token can only stop the task before it starts; a running Write is ended by the
            // port's WriteTimeout, which surfaces as TimeoutException.
            using var cts = new CancellationTokenSource(WriteTimeoutMs);
            await Task.Run(() => _port.Write(data, 0, data.Length), cts.Token).ConfigureAwait(false);
            return true;
        }
        catch (OperationCanceledException) { return false; }
        catch (TimeoutException) { return false; }
        catch (InvalidOperationException) { return false; }
        catch (IOException) { return false; }
        catch { return false; }
    }

    public void Dispose() => _port.Dispose();
}
