using System;
using System.Collections.Generic;

namespace CivBroker.Core;

/// <summary>
/// Incremental parser that converts raw serial byte streams into complete CI-V frames.
/// CI-V frames start with FE FE and end with FD.
/// </summary>
public sealed class CivFrameParser
{
    private readonly byte[] _buffer = new byte[MaxFrameSize];
    private const int MaxFrameSize = 2048;

    private int _position;

    /// <summary>
    /// Processes incoming bytes and yields completed CI-V frames.
    /// </summary>
    /// <param name="data">Raw bytes received from serial port.</param>
    /// <returns>Enumerable of complete CI-V frames.</returns>
    public IEnumerable<CivFrame> Push(ReadOnlyMemory<byte> data)
    {
        var bytes = data.ToArray();

        for (int i = 0; i < bytes.Length; i++)
        {
            byte b = bytes[i];

            // Prevent buffer overflow
            if (_position >= MaxFrameSize)
            {
                Array.Clear(_buffer, 0, MaxFrameSize);
                _position = 0;
            }

            _buffer[_position++] = b;

            // Check for terminator
            if (b == CivProtocol.Terminator)
            {
                var frame = TryExtractFrame();
                if (frame == null && _position >= 4) // Keep searching if we have minimal data
                {
                    // Invalid frame, shift buffer to look for next preamble; what it shifts to may
                    // already be a whole frame.
                    ShiftBufferToNextPreamble();
                    frame = TryExtractFrame();
                }

                if (frame != null)
                {
                    yield return frame;
                    _position = 0;
                }
            }
        }
    }

    /// <summary>
    /// Attempts to extract a complete frame from the buffer.
    /// </summary>
    private CivFrame? TryExtractFrame()
    {
        // Minimum frame: FE FE to To From Cmd FD = 6 bytes
        if (_position < 6)
            return null;

        // Check preamble
        if (_buffer[0] != CivProtocol.Preamble || _buffer[1] != CivProtocol.Preamble)
            return null;

        // Check terminator at end
        if (_buffer[_position - 1] != CivProtocol.Terminator)
            return null;

        // Extract frame
        var frameBytes = new byte[_position];
        Array.Copy(_buffer, 0, frameBytes, 0, _position);

        return new CivFrame { Raw = frameBytes };
    }

    /// <summary>
    /// Shifts buffer to start at next FE FE preamble.
    /// </summary>
    private void ShiftBufferToNextPreamble()
    {
        for (int i = 1; i < _position - 1; i++)
        {
            if (_buffer[i] == CivProtocol.Preamble && _buffer[i + 1] == CivProtocol.Preamble)
            {
                int newLength = _position - i;
                Array.Copy(_buffer, i, _buffer, 0, newLength);
                _position = newLength;
                return;
            }
        }

        // No preamble found, but last byte might be FE
        if (_buffer[_position - 1] == CivProtocol.Preamble)
        {
            _buffer[0] = CivProtocol.Preamble;
            _position = 1;
        }
        else
        {
            _position = 0;
        }
    }

    /// <summary>
    /// Resets the parser state, clearing any buffered data.
    /// </summary>
    public void Reset()
    {
        Array.Clear(_buffer, 0, MaxFrameSize);
        _position = 0;
    }
}
