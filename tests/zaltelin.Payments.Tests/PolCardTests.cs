/*
 * Exercises PolCardTerminalConnection over a real loopback TCP socket, with a peer task that plays
 * the terminal. The peer reads and writes messages framed by a two-byte length prefix. Each test
 * starts a listener on a free port and lets InitializeAsync perform the hello exchange. It then
 * runs one operation and checks the pipe-separated fields that were sent and the result that came
 * back. The peer ends on ReadByte so its socket stays open until the connection is disposed, and
 * each test awaits the peer before stopping the listener.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using zaltelin.Payments.Abstractions.Enums;
using zaltelin.Payments.Abstractions.Models;
using zaltelin.Payments.PolCard;
using zaltelin.Payments.PolCard.Mappers;
using zaltelin.Payments.PolCard.Models;
using zaltelin.Payments.PolCard.Services;

namespace zaltelin.Payments.Tests;

public class PolCardTests
{
    static async Task<string> Read(NetworkStream s)
    {
        var length = new byte[2];
        await s.ReadExactlyAsync(length);
        // The two prefix bytes form a big-endian length, so 0x00 0x1A means a 26-byte body.
        var body = new byte[length[0] << 8 | length[1]];
        await s.ReadExactlyAsync(body);
        return Encoding.ASCII.GetString(body);
    }

    static async Task Write(NetworkStream s, string message)
    {
        var body = Encoding.ASCII.GetBytes(message);
        // Writes the length high byte first: a 300-byte body is prefixed with 0x01 0x2C.
        await s.WriteAsync((byte[])[(byte)(body.Length >> 8), (byte)body.Length, .. body]);
    }

    static (TcpListener, PolCardTerminalConnection) Start()
    {
        // Port 0 lets the system pick a free port; the tests read it back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return (listener, new PolCardTerminalConnection(new PolCardMapper(), new PolCardTransactionContentService(), new NullTerminalLogger()));
    }

    [Fact]
    public async Task Hello_then_payment_ends_with_the_terminal_tlv_data()
    {
        var (listener, connection) = Start();
        string hello = null, payment = null;
        var display = $"|2820010|0|{Convert.ToHexString(Encoding.ASCII.GetBytes("ZBLIZ LUB WLOZ KARTE"))}|0|0|";
        var peer = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            var s = client.GetStream();
            hello = await Read(s);
            // A 0 in the second field of the hello reply lets the connection proceed; the last
            // test shows 1 blocking it.
            await Write(s, "|2840100|0|0|");
            payment = await Read(s);
            // The display message carries the prompt text as hex of ASCII. The test expects it to
            // show up as a WaitingForCard status, and it is sent twice.
            await Write(s, display);
            await Write(s, display);
            // Final message: the authorization code is hex of "123456", and the test expects the
            // amount field to surface as 12.34.
            await Write(s, "|2810000|000|0|0000|0|1A080006" + Convert.ToHexString(Encoding.ASCII.GetBytes("123456")) + "9F0206000000001234|");
            // Blocks until the connection closes the socket, keeping the peer alive through the
            // whole exchange.
            s.ReadByte();
        });
        var statuses = new List<TransactionIntermediateStatus>();

        Assert.True(await connection.InitializeAsync(IPAddress.Loopback, IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port));
        Assert.True(await connection.SendTransactionAsync(enumTransactionType.Sale, 12.34m, transactionId: "guid-1"));
        var end = await connection.WaitForTransactionEnd(TimeSpan.FromSeconds(10), new SyncProgress<TransactionIntermediateStatusMessage>(m => statuses.Add(m.Status)));
        connection.Dispose();
        await peer;
        listener.Stop();

        Assert.StartsWith("|2841111|0|||||1|", hello);
        var fields = payment.Split('|');
        // Field 4 is 12.34 as 1234 zero-padded to 12 digits, and field 25 is the transaction id
        // passed to SendTransactionAsync.
        Assert.Equal(("2811111", "00", "000000001234", "guid-1"), (fields[1], fields[2], fields[4], fields[25]));
        Assert.True(end.TransactionCompletedCorectly);
        var data = (PolCardTerminalData)end.RawData;
        Assert.Equal(("123456", "12.34"), (data.AuthCode, data.Amount));
        Assert.Contains(TransactionIntermediateStatus.WaitingForCard, statuses);
    }

    [Fact]
    public async Task Day_close_succeeds_only_on_the_report_finish_frame()
    {
        var (listener, connection) = Start();
        var peer = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            var s = client.GetStream();
            await Read(s);
            await Write(s, "|2840100|0|0|");
            await Read(s);
            // The first report request is answered with a frame that the connection does not treat
            // as a finished report, so IsSuccess is false.
            await Write(s, "|2830010|0|0|");
            await Read(s);
            // The second request gets the report-finish frame, and only that one counts as
            // success.
            await Write(s, "|2880300|000|0|0000|0|0|");
            s.ReadByte();
        });

        Assert.True(await connection.InitializeAsync(IPAddress.Loopback, IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port));
        Assert.False(((DailyReport)await connection.RetrieveDaylyReport()).IsSuccess);
        Assert.True(((DailyReport)await connection.RetrieveDaylyReport()).IsSuccess);
        connection.Dispose();
        await peer;
        listener.Stop();
    }

    [Fact]
    public async Task Hello_with_a_blocking_diagnostic_state_does_not_connect()
    {
        var (listener, connection) = Start();
        var peer = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            var s = client.GetStream();
            await Read(s);
            // A 1 in the second field of the hello reply marks a blocking diagnostic state, so
            // InitializeAsync returns false and the state stays Disconnected.
            await Write(s, "|2840100|1|0|");
            s.ReadByte();
        });

        Assert.False(await connection.InitializeAsync(IPAddress.Loopback, IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port));
        Assert.Equal(ConnectionState.Disconnected, connection.State);
        await peer;
        listener.Stop();
    }
}
