/*
 * Shared test helpers: a logger that discards everything, an IProgress that reports synchronously
 * on the caller's thread, and Frames, which builds and reads STX-framed messages.
 */
using System.Net.Sockets;
using System.Text;
using zaltelin.Payments.Abstractions.Interfaces;

namespace zaltelin.Payments.Tests;

class NullTerminalLogger : ILogger
{
    public void LogDebug(string msg) { }
    public void LogInfo(string msg) { }
    public void LogWarning(string msg) { }
    public void LogError(string msg) { }
    public void LogError(Exception exc, string msg) { }
}

class SyncProgress<T>(Action<T> report) : IProgress<T>
{
    public void Report(T value) => report(value);
}

static class Frames
{
    public const char FS = '\x1C';

    /// <summary>STX data ETX LRC, LRC = XOR of data and ETX (PeP and eService).</summary>
    public static byte[] Stx(string data)
    {
        var bytes = Encoding.ASCII.GetBytes(data);
        // For data "20": 3 ^ 0x32 = 0x31, then 0x31 ^ 0x30 = 0x01, so the frame is 02 32 30 03 01.
        return [2, .. bytes, 3, bytes.Aggregate((byte)3, (lrc, b) => (byte)(lrc ^ b))];
    }

    public static async Task<byte[]?> ReadStx(NetworkStream s)
    {
        var frame = new List<byte>();
        var b = new byte[1];
        while (await s.ReadAsync(b) == 1)
        {
            frame.Add(b[0]);
            // A frame ends on the byte after an ETX, which is the LRC.
            if (frame.Count > 2 && frame[^2] == 3) return frame.ToArray();
        }
        // Returns null when the stream ends before a complete frame arrives; the peers' read loops
        // stop on that.
        return null;
    }
}
