using System;

namespace CivBroker.Core;

/// <summary>
/// CI-V protocol constants and helpers.
/// </summary>
public static class CivProtocol
{
    public const byte Preamble = 0xFE;
    public const byte Terminator = 0xFD;
    public const byte Ack = 0xFB;
    public const byte Nak = 0xFA;

    /// <summary>
    /// Creates a matcher function for request/response correlation.
    /// Responses swap To↔From and echo the command.
    /// </summary>
    public static Func<CivFrame, bool> CreateMatcher(CivFrame request)
    {
        if (request.Raw.Length < 6)
            return _ => true;

        var req = request.Raw;
        var reqCmd = req[4];
        var reqTo = req[2];
        var reqFrom = req[3];

        return response =>
        {
            var respBytes = response.Raw;
            if (respBytes.Length < 6)
                return false;

            var respCmd = respBytes[4];
            var respTo = respBytes[2];
            var respFrom = respBytes[3];

            // ACK/NAK - accept immediately, ignore addressing
            if (respCmd == Ack || respCmd == Nak)
                return true;
            // Reject frames addressed like the request itself (echo of our own command)
            if (respTo == reqTo && respFrom == reqFrom)
                return false;

            // Response must echo the command
            if (respCmd != reqCmd)
                return false;

            if (respTo != reqFrom || respFrom != reqTo)
                return false;

            // Response must be at least as long as the request
            if (respBytes.Length < req.Length)
                return false;

            return true;
        };
    }

    /// <summary>
    /// Validates that a frame has correct CI-V structure.
    /// </summary>
    public static bool IsValidFrame(byte[] frame)
    {
        // Minimum: FE FE To From Command FD (6 bytes)
        if (frame.Length < 6)
            return false;

        // Check preamble
        if (frame[0] != Preamble || frame[1] != Preamble)
            return false;

        // Check terminator
        if (frame[frame.Length - 1] != Terminator)
            return false;

        return true;
    }

    /// <summary>
    /// Extracts command byte from frame.
    /// </summary>
    public static byte? GetCommand(CivFrame frame)
    {
        if (frame.Raw.Length < 6)
            return null;

        return frame.Raw[4];
    }

    /// <summary>
    /// Checks if frame is an ACK (FB command).
    /// </summary>
    public static bool IsAck(CivFrame frame) => GetCommand(frame) == Ack;

    /// <summary>
    /// Checks if frame is a NAK (FA command).
    /// </summary>
    public static bool IsNak(CivFrame frame) => GetCommand(frame) == Nak;
}
