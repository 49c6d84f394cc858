/*
 * Runs the Adyen terminal connection against a minimal HTTP/1.1 server on a loopback socket. That
 * server records each request body and answers login, payment and other messages with canned JSON.
 * LoopbackFactory gives the connection an HttpClient whose Redirect handler rewrites every request
 * URI to that server. The payment test logs in, sends a sale, waits for its end and logs out. It
 * then checks the outgoing payment request and how the accepted or refused reply is mapped into
 * AdyenTerminalData. A second test shows that a payment without a service id is not sent.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using zaltelin.Payments.Abstractions.Enums;
using zaltelin.Payments.Abstractions.Interfaces;
using zaltelin.Payments.Adyen;
using zaltelin.Payments.Adyen.Enums;
using zaltelin.Payments.Adyen.Mappers;
using zaltelin.Payments.Adyen.Models;
using zaltelin.Payments.Adyen.Services;
using zaltelin.Payments.Adyen.Wrappers;

namespace zaltelin.Payments.Tests;

// The terminal speaks HTTPS on :8443 with Adyen's certificates; the injected factory sends to a local HTTP peer instead.
public class AdyenTests
{
    class LoopbackFactory(int port) : IAdyenHttpClientFactory
    {
        /// <summary>
        /// Ignores config, environment and logger. Each client it creates sends to the local peer.
        /// </summary>
        public HttpClient Create(global::Adyen.Config config, global::Adyen.Model.Environment environment, ILogger logger) => new(new Redirect(port));
    }

    class Redirect(int port) : DelegatingHandler(new HttpClientHandler())
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // Every request, whatever its original host or path, goes to the same plain HTTP
            // endpoint on the peer's port, so no TLS is involved.
            request.RequestUri = new Uri($"http://127.0.0.1:{port}/nexo/");
            return base.SendAsync(request, ct);
        }
    }

    static string Base64(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

    /// <summary>
    /// Wraps a payload in a SaleToPOIResponse envelope with an empty MessageHeader. For example,
    /// Reply("LoginResponse", "{}") gives
    /// {"SaleToPOIResponse":{"MessageHeader":{},"LoginResponse":{}}}.
    /// </summary>
    static string Reply(string payload, string body) => $"{{\"SaleToPOIResponse\":{{\"MessageHeader\":{{}},\"{payload}\":{body}}}}}";

    /// <summary>
    /// Serves one request per connection and keeps accepting until a LogoutRequest has been
    /// answered, which completes the task the test awaits.
    /// </summary>
    static async Task Serve(TcpListener listener, List<JObject> requests, string paymentResponse)
    {
        while (true)
        {
            using var client = await listener.AcceptTcpClientAsync();
            var reader = new StreamReader(client.GetStream());
            int length = 0;
            // Reads header lines up to the blank line, keeping only the Content-Length value. The
            // body is then read as that many characters and parsed as JSON.
            for (string line; (line = await reader.ReadLineAsync()) != "";)
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line[15..]);
            var body = new char[length];
            await reader.ReadBlockAsync(body);
            var request = JObject.Parse(new string(body));
            requests.Add(request);
            var message = (JObject)request["SaleToPOIRequest"];
            // Login gets a fixed success reply, payment gets the reply the test built, and
            // anything else, such as logout, gets an empty JSON object.
            var reply = message["LoginRequest"] != null ? Reply("LoginResponse", "{\"Response\":{\"Result\":\"Success\"}}")
                : message["PaymentRequest"] != null ? paymentResponse : "{}";
            var bytes = Encoding.UTF8.GetBytes(reply);
            // The exact Content-Length lets the client read the whole reply. Connection: close
            // tells it not to reuse the socket, matching the one-request-per-connection loop.
            await client.GetStream().WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n"));
            await client.GetStream().WriteAsync(bytes);
            if (message["LogoutRequest"] != null) return;
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Payment_request_is_sent_and_the_reply_mapped(bool accepted)
    {
        // The accepted reply carries base64 AdditionalResponse JSON with card type and tid, POI
        // transaction data and the authorized amount. The refused reply has Result Failure,
        // ErrorCondition Refusal and base64 JSON holding only a message.
        var paymentResponse = Reply("PaymentResponse", accepted
            ? $"{{\"Response\":{{\"Result\":\"Success\",\"AdditionalResponse\":\"{Base64("{\"additionalData\":{\"cardType\":\"visa\",\"tid\":\"T1\"}}")}\"}},"
              + "\"POIData\":{\"POITransactionID\":{\"TransactionID\":\"poi-1\",\"TimeStamp\":\"2025-01-02T03:04:05\"}},"
              + "\"PaymentResult\":{\"AmountsResp\":{\"Currency\":\"PLN\",\"AuthorizedAmount\":12.34}}}"
            : $"{{\"Response\":{{\"Result\":\"Failure\",\"ErrorCondition\":\"Refusal\",\"AdditionalResponse\":\"{Base64("{\"message\":\"Odmowa\"}")}\"}}}}");
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var requests = new List<JObject>();
        // Not awaited here; it is awaited after CloseAsync, once the logout has been answered and
        // the loop has returned.
        var peer = Serve(listener, requests, paymentResponse);
        var connection = new AdyenTerminalConnection(new AdyenLocalWrapper("Detal", "P400-123"), new AdyenMapper(), new NullTerminalLogger(),
            new LoopbackFactory(((IPEndPoint)listener.LocalEndpoint).Port));

        Assert.True(await connection.InitializeAsync(IPAddress.Loopback, "key", "pass", 1, new AdyenLoginModel { RequestServiceId = "login-1" },
            new AdyenAppInfo { MerchantApplicationName = "Detal" }, TimeSpan.FromSeconds(5)));
        Assert.True(await connection.SendTransactionAsync(enumTransactionType.Sale, 12.34m, transactionId: "tx-1", requestServiceId: "svc-1", isFiscalServerUsed: true));
        var end = await connection.WaitForTransactionEnd(TimeSpan.FromSeconds(10));
        await connection.CloseAsync("svc-2");
        await peer;

        // Exactly one recorded request must be a payment. Its header must carry category Payment,
        // the service id passed to SendTransactionAsync and the POIID given to AdyenLocalWrapper.
        var sent = (JObject)requests.Single(r => r["SaleToPOIRequest"]["PaymentRequest"] != null)["SaleToPOIRequest"];
        Assert.Equal(("Payment", "svc-1", "P400-123"), ((string)sent["MessageHeader"]["MessageCategory"], (string)sent["MessageHeader"]["ServiceID"], (string)sent["MessageHeader"]["POIID"]));
        var payment = sent["PaymentRequest"];
        Assert.Equal(12.34m, (decimal)payment["PaymentTransaction"]["AmountsReq"]["RequestedAmount"]);
        Assert.Equal("tx-1", (string)payment["SaleData"]["SaleTransactionID"]["TransactionID"]);
        // TenderOption must be ReceiptHandler in the sent request; this sale is sent with
        // isFiscalServerUsed set to true.
        Assert.Equal("ReceiptHandler", (string)payment["SaleData"]["SaleToAcquirerData"]["TenderOption"]);

        Assert.True(end.TransactionCompleted);
        Assert.Equal(accepted, end.TransactionCompletedCorectly);
        var data = (AdyenTerminalData)end.RawData;
        if (accepted)
        {
            Assert.Equal(AdyenResultType.Success, data.Response.Result);
            Assert.Equal(("visa", "T1"), (data.Response.AdditionalResponse.CardType, data.Response.AdditionalResponse.Tid));
            Assert.Equal("poi-1", data.POIData.POITransactionID.TransactionID);
            Assert.Equal(12.34m, data.PaymentResult.AmountsResp.AuthorizedAmount);
        }
        else
        {
            Assert.Equal((AdyenResultType.Failure, AdyenErrorConditionType.Refusal), (data.Response.Result, data.Response.ErrorCondition));
            // For the refusal, AdditionalResponse must map to null even though the reply carried a
            // base64 message.
            Assert.Null(data.Response.AdditionalResponse);
        }
    }

    [Fact]
    public async Task Payment_without_a_service_id_is_not_sent()
    {
        // The connection is built without a factory and never initialized. SendTransactionAsync
        // called without a requestServiceId must return false.
        var connection = new AdyenTerminalConnection(new AdyenLocalWrapper("Detal", "P400-123"), new AdyenMapper(), new NullTerminalLogger());

        Assert.False(await connection.SendTransactionAsync(enumTransactionType.Sale, 1m));
    }
}
