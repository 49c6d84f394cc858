/*
 * Tests the eService terminal client over loopback TCP, using STX frames built and read by the
 * Frames helpers. The first test plays a terminal that answers status polls, a start request and a
 * result request. It checks the reported statuses, the parsed authorization data and the LRC of
 * every request. The second splits one reply across two TCP writes and checks that
 * TcpCommunicationService returns it whole. The third drops the connection during a daily report
 * and expects a null report.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using zaltelin.Payments.Abstractions.Enums;
using zaltelin.Payments.Abstractions.Models;
using zaltelin.Payments.eService;
using zaltelin.Payments.eService.Models;
using zaltelin.Payments.eService.Services;
using static zaltelin.Payments.Tests.Frames;

namespace zaltelin.Payments.Tests;

public class EServiceTests
{
    [Theory]
    [InlineData("0", true)]
    [InlineData("1", false)]
    public async Task Payment_is_polled_to_its_end_and_the_result_read(string transactionResult, bool accepted)
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var requests = new List<string>();
        // lrcOk stays true only while every received frame's last byte equals the LRC that Stx
        // computes for the same data. started becomes true once a request beginning with 21 is
        // seen.
        bool lrcOk = true, started = false;
        int polls = 0;
        var peer = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            while (await ReadStx(stream) is { } frame)
            {
                // Bytes from index 1 to length-3 are the data between STX and ETX, leaving out the
                // trailing ETX and LRC.
                var data = Encoding.ASCII.GetString(frame, 1, frame.Length - 3);
                lrcOk &= Stx(data)[^1] == frame[^1];
                requests.Add(data);
                started |= data.StartsWith("21");
                // The reply depends on the first field. A 20 before the start gets one answer. The
                // first 20 after the start gets the reply carrying 16,1,1,0,Zbliz karte, and later
                // ones get a shorter reply. A 21 is acknowledged. Anything else gets the result
                // with the tested transactionResult, code AUTH01, 33 commas and DF05022512.
                var reply = data.Split(FS)[0] switch
                {
                    "20" when !started => $"20{FS}0{FS}0",
                    "20" => ++polls == 1 ? $"20{FS}0{FS}1{FS}0{FS}16,1,1,0,Zbliz karte" : $"20{FS}0{FS}6",
                    "21" => $"21{FS}0",
                    _ => $"22{FS}0{FS}1{FS}{transactionResult}{FS}AUTH01" + new string(',', 33) + "DF05022512"
                };
                await stream.WriteAsync(Stx(reply));
            }
        });
        var connection = new EServiceTerminalConnection(new EServiceTransactionContentService(), null, new EServiceMessageParseService(), new NullTerminalLogger());
        var statuses = new List<TransactionIntermediateStatus>();

        Assert.True(await connection.InitializeAsync(IPAddress.Loopback, IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port));
        Assert.True(await connection.SendTransactionAsync(enumTransactionType.Sale, 12.34m));
        // SyncProgress records each status on the reporting thread, so statuses is complete once
        // WaitForTransactionEnd returns.
        var end = await connection.WaitForTransactionEnd(TimeSpan.FromSeconds(20), new SyncProgress<TransactionIntermediateStatusMessage>(m => statuses.Add(m.Status)));
        await connection.CloseAsync();
        await peer;

        Assert.True(end.TransactionCompleted);
        Assert.Equal(accepted, end.TransactionCompletedCorectly);
        var details = ((EServiceTerminalData)end.RawData).TransactionData.Details;
        Assert.Equal("AUTH01", details.AuthorizationCode);
        Assert.Equal(new YearMonth(25, 12), details.CardExpiryDate);
        Assert.Contains(TransactionIntermediateStatus.WaitingForCard, statuses);
        // The sale of 12.34 must go out as a 21 request whose last field is 1234.
        Assert.Contains($"21{FS}1{FS}1{FS}1234", requests);
        Assert.True(lrcOk);
    }

    [Fact]
    public async Task Reply_split_over_two_tcp_segments_is_read_whole()
    {
        // Registers the code-page encodings before TcpCommunicationService is used.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var reply = Stx($"20{FS}0{FS}1{FS}0{FS}16,1,1,0,Zbliz karte");
        var peer = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            await ReadStx(stream);
            // Sends the first 10 bytes, pauses 100 ms, then sends the rest, so the reply arrives
            // in separate segments and the client must keep reading until the frame is complete.
            await stream.WriteAsync(reply.AsMemory(0, 10));
            await Task.Delay(100);
            await stream.WriteAsync(reply.AsMemory(10));
            // Blocks until the client closes, which keeps the connection open while the reply is
            // read.
            stream.ReadByte();
        });
        var tcp = new TcpCommunicationService();

        Assert.True(await tcp.InitializeAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port, IPAddress.Loopback));
        var response = await tcp.SendDataAsync(Stx($"20{FS}1"), null);
        tcp.Close();
        await peer;

        // The response string must equal the whole framed reply, with STX, ETX and LRC included,
        // decoded as ASCII.
        Assert.Equal(Encoding.ASCII.GetString(reply), response);
    }

    [Fact]
    public async Task Daily_report_ends_when_the_terminal_drops_the_connection_while_its_transactions_are_read()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var peer = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            while (await ReadStx(stream) is { } frame)
            {
                var job = Encoding.ASCII.GetString(frame, 1, 2);
                // On a 33 request the peer returns without replying, and disposing the client
                // closes the connection in the middle of the report.
                if (job == "33") return;
                // A 20 gets a short reply; any other job gets a reply listing 000001,000002.
                await stream.WriteAsync(Stx(job == "20" ? $"20{FS}0{FS}0" : $"{job}{FS}0{FS}000001,000002"));
            }
        });
        var connection = new EServiceTerminalConnection(new EServiceTransactionContentService(), null, new EServiceMessageParseService(), new NullTerminalLogger());

        Assert.True(await connection.InitializeAsync(IPAddress.Loopback, IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port));
        var report = await connection.RetrieveDaylyReport().WaitAsync(TimeSpan.FromSeconds(10));
        await connection.CloseAsync();
        await peer;

        // The dropped connection must yield a null report. If the call hangs instead, WaitAsync
        // fails the test after 10 seconds.
        Assert.Null(report);
    }
}
