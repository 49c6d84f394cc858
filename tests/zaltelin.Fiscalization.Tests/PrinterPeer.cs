/*
 * Stands in for a network fiscal printer. It listens on a free loopback port, accepts one
 * connection in the background and gathers bytes until the caller's isComplete predicate accepts
 * the buffer. Each complete frame is decoded as Latin-1, recorded in Frames under a lock and
 * answered with the reply function's text, also encoded as Latin-1.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace zaltelin.Fiscalization.Tests;

/// <summary>Drukarka na 127.0.0.1: zbiera ramki i odpowiada na każdą według przekazanej funkcji.</summary>
internal sealed class PrinterPeer : IDisposable
{
    private readonly TcpListener listener = new(IPAddress.Loopback, 0);

    public PrinterPeer(Func<List<byte>, bool> isComplete, Func<string, string> reply)
    {
        listener.Start();
        _ = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            var frame = new List<byte>();
            var buffer = new byte[4096];
            int count;
            while ((count = await stream.ReadAsync(buffer)) > 0)
            {
                frame.AddRange(buffer.Take(count));
                // A frame split across several reads keeps growing until isComplete returns true.
                // Two frames arriving in one read are handed over as one string.
                if (!isComplete(frame)) continue;
                var text = Text(frame.ToArray());
                frame.Clear();
                lock (Frames) Frames.Add(text);
                await stream.WriteAsync(Encoding.Latin1.GetBytes(reply(text)));
            }
        });
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    /// <summary>
    /// Filled from the background task under lock(Frames).
    /// </summary>
    public List<string> Frames { get; } = new();

    public static string Text(byte[] bytes) => Encoding.Latin1.GetString(bytes);

    public void Dispose() => listener.Stop();
}
