using System.Net.Sockets;
using System.Text;
using MediatR;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Models;

namespace Lorvomex.Detal.Client.Tests.Infrastructure;

// Wspólne dla testów urządzeń na 127.0.0.1: ramki protokołów, odpowiedzi drukarki i interfejs lokalny.
public static class DevicePeers
{
    public const char FS = '\x1C', GS = '\x1D', RS = '\x1E', STX = '\x02', ETX = '\x03';

    public static async Task<string> LocalInterfaceId(IMediator mediator)
        => (await mediator.Send(new RetrieveLocalInterfacesQuery())).Data.First().InterfaceID.ToString();

    public static async Task<string?> ReadFrame(NetworkStream stream, byte last, int trailing = 1)
    {
        var frame = new List<byte>();
        var b = new byte[1];
        while (await stream.ReadAsync(b) == 1)
        {
            frame.Add(b[0]);
            if (frame.Count > trailing && frame[^(trailing + 1)] == last) return Encoding.Latin1.GetString(frame.ToArray());
        }
        return null;
    }

    // Drukarka na 127.0.0.1 dla protokołu: odpowiedź na tabelę PTU i na pozostałe polecenia paragonu.
    public static string PrinterReply(Protocol protocol, string frame) => protocol switch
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
