namespace CivBroker.Ports;

/// <summary>
/// Transport-agnostic serial port abstraction.
///
/// Implementations:
///   SerialPortAdapter  — real hardware (System.IO.Ports.SerialPort)
/// </summary>
public interface ISerialEndpoint : IDisposable
{
    /// <summary>Raised on the poll/reader thread when data is available.</summary>
    event Action<ReadOnlyMemory<byte>> DataReceived;

    /// <summary>Open the port. Throws if it cannot be opened.</summary>
    void Open();

    /// <summary>Write bytes; returns false if the write timed out.</summary>
    Task<bool> WriteAsync(byte[] data);
}
