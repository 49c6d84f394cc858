/*
 * Simulates a TCP device on loopback for the infrastructure tests. The constructor starts a
 * listener and, for each connection, reads frames that end at ETX plus any trailing bytes. It
 * turns each frame into request text, records it and writes back the reply bytes. EService and
 * Printer set the framing for the payment terminal and for the fiscal printers, and Requests shows
 * a test what the device received.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using MediatR;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Models;

namespace Lorvomex.Detal.Client.Tests.Infrastructure;

// Urządzenie na 127.0.0.1 (port 0): przyjmuje połączenia, zapisuje każde żądanie i odpowiada na nie.
public sealed class DevicePeer : IDisposable
{
    /// <summary>
    /// Field, group and record separators, and start and end of text.
    /// </summary>
    public const char FS = '\x1C', GS = '\x1D', RS = '\x1E', STX = '\x02', ETX = '\x03';
    private readonly TcpListener listener = new(IPAddress.Loopback, 0);
    private readonly List<string> requests = [];

    /// <summary>
    /// trailing is the number of bytes after ETX that still belong to a frame. request maps a frame
    /// to the recorded text, and reply builds the answer from that text.
    /// </summary>
    private DevicePeer(int trailing, Func<string, string> request, Func<string, byte[]> reply)
    {
        listener.Start();
        _ = Task.Run(async () =>
        {
            // Each accepted client is served on its own task. The loop ends once Dispose stops the
            // listener.
            while (await listener.AcceptTcpClientAsync() is { } tcp)
                _ = Task.Run(async () =>
                {
                    using var stream = tcp.GetStream();
                    // A null frame means the other side closed the stream.
                    while (await ReadFrame(stream, 3, trailing) is { } frame)
                    {
                        var data = request(frame);
                        lock (requests) requests.Add(data);
                        await stream.WriteAsync(reply(data));
                    }
                });
        });
    }

    public static async Task<string> LocalInterfaceId(IMediator mediator)
        => (await mediator.Send(new RetrieveLocalInterfacesQuery())).Data.First().InterfaceID.ToString();

    /// <summary>
    /// The port the system chose for port 0.
    /// </summary>
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    /// <summary>
    /// Returns a copy taken under the lock, because connection tasks add requests concurrently.
    /// </summary>
    public string[] Requests { get { lock (requests) return [.. requests]; } }

    // Terminal eService: żądaniem są dane ramki STX dane ETX LRC; odpowiedź w takiej samej ramce.
    public static DevicePeer EService(Func<string, string> reply) => new(1, frame => frame[1..^2], data =>
    {
        // The reply frame is STX, the data, ETX, and an LRC that XORs ETX with each data byte. For
        // "21" that gives 0x03 ^ 0x32 ^ 0x31 = 0x00.
        var bytes = Encoding.ASCII.GetBytes(reply(data));
        return [2, .. bytes, 3, bytes.Aggregate((byte)3, (lrc, b) => (byte)(lrc ^ b))];
    });

    // Drukarka fiskalna protokołu: żądaniem jest cała ramka, odpowiedź z PrinterReply.
    public static DevicePeer Printer(Protocol protocol) => new(0, frame => frame, frame => Encoding.Latin1.GetBytes(PrinterReply(protocol, frame)));

    public void Dispose() => listener.Stop();

    private static async Task<string?> ReadFrame(NetworkStream stream, byte last, int trailing)
    {
        var frame = new List<byte>();
        var b = new byte[1];
        while (await stream.ReadAsync(b) == 1)
        {
            frame.Add(b[0]);
            // The frame ends when the byte trailing positions before the last one equals last.
            // With trailing 1, one byte after ETX is read before returning.
            if (frame.Count > trailing && frame[^(trailing + 1)] == last) return Encoding.Latin1.GetString(frame.ToArray());
        }
        return null;
    }

    // Drukarka na 127.0.0.1 dla protokołu: odpowiedź na tabelę PTU i na pozostałe polecenia paragonu.
    private static string PrinterReply(Protocol protocol, string frame) => protocol switch
    {
        Protocol.Posnet => STX + (frame[1..].Split('\t')[0] switch
        {
            "sfsk" => "sfsk\tva23,00\tvb8,00\tvc5,00\tvd0,00\tve100,00\tvf101,00\tvg101,00\t",
            "scnt" => "scnt\thn123\tbt45\tnuABC12345678\t",
            var cmd => cmd + "\t"
        }) + "#0000" + ETX,
        _ => STX + frame[1..frame.IndexOf(FS)] + FS + (frame[1..frame.IndexOf(FS)] switch
        {
            "1" => $"{GS}AA23,00{RS}B8,00{RS}C5,00{RS}D0,00{RS}E={RS}F?{RS}G?",
            "4" => GS + "ABC123",
            "3" => GS + "45",
            _ => ""
        }) + "0000" + ETX
    };
}
