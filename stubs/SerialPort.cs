/*
 * Stand-in for System.IO.Ports.SerialPort, compiled into CivBroker.Ports only when not building on
 * Windows (see CivBroker.Ports.csproj). Mono's own SerialPort cannot open a pty and never raises
 * DataReceived, so this class opens the device at the port name (here the end of a socat pty
 * pair) through libc, reads it on a background thread and raises DataReceived with the bytes it
 * holds for BytesToRead and Read. It has only the members that SerialPortAdapter calls.
 */
using System.Runtime.InteropServices;

namespace System.IO.Ports;

internal sealed class SerialPort : IDisposable
{
    private const int O_RDWR = 0x2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800, EAGAIN = 11;
    private const short POLLIN = 0x1, POLLOUT = 0x4;
    private const int PollIntervalMs = 100;

    private readonly string _portName;
    private readonly Queue<byte> _received = new();
    private int _fd = -1;
    private volatile bool _open;
    private Thread? _reader;

    /// <summary>A pty has no line speed, so the baud rate is not used.</summary>
    public SerialPort(string portName, int baudRate) => _portName = portName;

    public int WriteTimeout { get; set; }
    public int ReadTimeout { get; set; }

    public event EventHandler? DataReceived;

    public int BytesToRead
    {
        get { lock (_received) return _received.Count; }
    }

    /// <summary>Opens the device; throws IOException when it does not exist or cannot be opened.</summary>
    public void Open()
    {
        _fd = open(_portName, O_RDWR | O_NOCTTY | O_NONBLOCK);
        if (_fd < 0)
            throw new IOException($"The port '{_portName}' cannot be opened (errno {Marshal.GetLastWin32Error()}).");
        _open = true;
        _reader = new Thread(ReadLoop) { IsBackground = true, Name = _portName };
        _reader.Start();
    }

    public int Read(byte[] buffer, int offset, int count)
    {
        lock (_received)
        {
            var n = Math.Min(count, _received.Count);
            for (int i = 0; i < n; i++)
                buffer[offset + i] = _received.Dequeue();
            return n;
        }
    }

    /// <summary>Writes all bytes, or throws TimeoutException once WriteTimeout has passed.</summary>
    public void Write(byte[] buffer, int offset, int count)
    {
        if (!_open)
            throw new InvalidOperationException("The port is closed.");

        var deadline = DateTime.UtcNow.AddMilliseconds(WriteTimeout);
        while (count > 0)
        {
            var chunk = new byte[count];
            Array.Copy(buffer, offset, chunk, 0, count);
            var written = (int)write(_fd, chunk, (IntPtr)count);
            if (written > 0)
            {
                offset += written;
                count -= written;
                continue;
            }
            if (Marshal.GetLastWin32Error() != EAGAIN)
                throw new IOException($"Write to '{_portName}' failed.");

            var left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
            if (left <= 0 || Poll(POLLOUT, left) <= 0)
                throw new TimeoutException($"Write to '{_portName}' timed out.");
        }
    }

    private void ReadLoop()
    {
        var buffer = new byte[4096];
        while (_open)
        {
            if (Poll(POLLIN, PollIntervalMs) <= 0)
                continue;

            var n = (int)read(_fd, buffer, (IntPtr)buffer.Length);
            if (n <= 0)
            {
                if (n < 0 && Marshal.GetLastWin32Error() == EAGAIN)
                    continue;
                break; // The device is gone.
            }

            lock (_received)
            {
                for (int i = 0; i < n; i++)
                    _received.Enqueue(buffer[i]);
            }
            DataReceived?.Invoke(this, EventArgs.Empty);
        }
    }

    private int Poll(short events, int timeoutMs)
    {
        var fds = new PollFd { Fd = _fd, Events = events };
        return poll(ref fds, 1, timeoutMs);
    }

    /// <summary>Stops the reader before the descriptor is closed, so no read lands on a reused one.</summary>
    public void Dispose()
    {
        if (_fd < 0)
            return;
        _open = false;
        _reader?.Join();
        close(_fd);
        _fd = -1;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct PollFd
    {
        public int Fd;
        public short Events;
        public short Revents;
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int open(string path, int flags);

    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);

    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

    [DllImport("libc", SetLastError = true)]
    private static extern int poll(ref PollFd fds, uint count, int timeoutMs);

    [DllImport("libc")]
    private static extern int close(int fd);
}
