/*
 * Runs three fiscal-printer drivers against an in-process TCP peer on loopback and checks the
 * exact frames each one sends and how it reads the replies. Each PrinterPeer is built from two
 * lambdas: a predicate that says when the buffered characters form a whole frame, and a function
 * that maps a received frame to a canned reply. The tests then read peer.Frames in the order the
 * driver sent them. Two drivers get factory helpers that open their TCP service on the peer's port
 * before the driver is built, while the third is wired inline. Each checksum is pinned once
 * against a fixed input, and later frames are compared either whole or with the framing characters
 * sliced off.
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Models;
using Elzab = zaltelin.Fiscalization.ElzabSTX;
using Novitus = zaltelin.Fiscalization.NovitusOnline;
using Posnet = zaltelin.Fiscalization.PosnetOnline;

namespace zaltelin.Fiscalization.Tests;

public class PrinterTests
{
    /// <summary>
    /// Control characters used both to build the canned replies and to slice the received frames in
    /// the asserts.
    /// </summary>
    private const char STX = '\x02', ETX = '\x03', ESC = '\x1b', FS = '\x1c', GS = '\x1d', RS = '\x1e';

    /// <summary>
    /// Shared fixture with one line of 2 × 3.49 = 6.98 at rate A, paid with 10 in cash, so the
    /// expected change is 3.02. The receipt tests derive their expected amounts from these numbers.
    /// </summary>
    private static Receipt MilkForCash()
    {
        var receipt = new Receipt();
        receipt.Lines.Add(new ReceiptLine("Mleko", 2m, 3.49m, PTU.A));
        receipt.Payments.Add(new ReceiptPaymentMethod(PaymentMethod.Cash, 10m));
        return receipt;
    }

    // ---------- Posnet: STX cmd\tpola\t # CRC16-CCITT ETX ----------

    private static PrinterPeer PosnetPeer(Func<string, string> answer = null) => new(f => f[^1] == ETX, frame =>
    {
        // The command name is the text between STX and the first tab, so "\x02trline\tnaMleko..."
        // yields "trline".
        var cmd = frame[1..].Split('\t')[0];
        // When answer is absent or returns null, the counters query gets hn123, bt45 and
        // nuABC12345678 and every other command gets its own name echoed back. "#0000" fills the
        // checksum slot before ETX.
        return STX + (answer?.Invoke(cmd) ?? (cmd == "scnt" ? "scnt\thn123\tbt45\tnuABC12345678\t" : cmd + "\t")) + "#0000" + ETX;
    });

    private static async Task<Posnet.FiscalizationService> PosnetAsync(PrinterPeer peer)
    {
        var tcp = new Posnet.Services.TcpCommunicationService();
        // InitializeAsync has to succeed against the peer's port before the driver is built on top
        // of the TCP service.
        Assert.True(await tcp.InitializeAsync(IPAddress.Loopback, peer.Port, IPAddress.Loopback));
        return new Posnet.FiscalizationService(tcp, PageCoding.DrukarkaWindows1250);
    }

    [Fact]
    public async Task Posnet_receipt_sends_crc_framed_commands_and_reads_counters()
    {
        var crc = new Posnet.Services.CRC16CCITT(PageCoding.DrukarkaWindows1250);
        // Pins the checksum routine against nine fixed ASCII digits, so later whole-frame asserts
        // can rebuild expected frames with PrepareMessage.
        Assert.Equal(STX + "123456789#31C3" + ETX, PrinterPeer.Text(crc.PrepareMessage(Encoding.ASCII.GetBytes("123456789"))));

        using var peer = PosnetPeer();
        using var printer = await PosnetAsync(peer);
        var result = printer.PrintReceipt(MilkForCash());

        Assert.True(result.Succeded);
        // 123 comes from the hn field of the default counters reply, and the identification number
        // comes from its nu field.
        Assert.Equal(123, result.Result.LastReceiptNumber);
        Assert.Equal("ABC12345678", result.Result.IdentificationNumber);
        // Price 3.49 goes out as 349 grosze, quantity 2 as il2, and rate A as vt0.
        var line = "trline\tnaMleko\tvt0\tpr349\til2\t";
        Assert.Equal(PrinterPeer.Text(crc.PrepareMessage(Encoding.ASCII.GetBytes(line))), peer.Frames[1]);
        // Cash 10 is sent as wa1000, and the change of 3.02 as a second payment wa302 with the re1
        // flag. trend carries the total 698, the payment 1000 and the change 302, and the counters
        // query comes last. Slicing from index 1 up to '#' drops STX and the checksum.
        Assert.Equal(new[] { "trinit\tbm0\t", line, "trpayment\tty0\twa1000\t", "trpayment\tty0\twa302\tnaRESZTA\tre1\t", "trend\tto698\top0\tfp1000\tre302\t", "scnt\t" },
            peer.Frames.Select(x => x[1..x.IndexOf('#')]));
    }

    [Fact]
    public async Task Posnet_command_error_stops_the_receipt_and_becomes_the_drivers_error()
    {
        // Only trline is answered with the error ?2038; every other command gets the default
        // reply.
        using var peer = PosnetPeer(cmd => cmd == "trline" ? "trline\t?2038\t" : null);
        using var printer = await PosnetAsync(peer);
        var result = printer.PrintReceipt(MilkForCash());

        Assert.False(result.Succeded);
        Assert.Equal(2038, result.Error.Number);
        Assert.StartsWith("Linia rachunku (1)", result.Error.Description);
        // Only trinit and the failing trline were sent, so nothing follows the failed line, not
        // even a cancel.
        Assert.Equal(2, peer.Frames.Count);
    }

    [Fact]
    public async Task Posnet_daily_report_sends_the_date()
    {
        using var peer = PosnetPeer();
        using var printer = await PosnetAsync(peer);

        Assert.True(printer.DailyReport(new DateTime(2024, 5, 31)).Succeded);
        // [1..^6] drops the leading STX and the trailing '#', the four checksum characters and
        // ETX.
        Assert.Equal("dailyrep\tda2024-05-31\t", peer.Frames.Single()[1..^6]);
    }

    [Fact]
    public async Task Posnet_fractional_quantity_goes_with_a_dot_and_a_half_grosz_line_is_rounded_up()
    {
        var culture = CultureInfo.CurrentCulture;
        // pl-PL writes decimals with a comma, so this proves the quantity is formatted
        // independently of the current culture. The finally block restores the culture for the
        // other tests.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("pl-PL");
        try
        {
            using var peer = PosnetPeer();
            using var printer = await PosnetAsync(peer);
            var receipt = new Receipt();
            receipt.Lines.Add(new ReceiptLine("Ser", 0.5m, 1.01m, PTU.A));
            receipt.Payments.Add(new ReceiptPaymentMethod(PaymentMethod.Cash, 1m));

            Assert.True(printer.PrintReceipt(receipt).Succeded);
            var frames = peer.Frames.Select(x => x[1..x.IndexOf('#')]).ToList();
            // 0.5 is sent with a dot even though the current culture would print 0,5.
            Assert.Contains("trline\tnaSer\tvt0\tpr101\til0.5\t", frames);
            // 0.5 × 1.01 = 0.505 grosze-level total, rounded up to 51. The payment of 1 becomes
            // fp100 and the change becomes 49.
            Assert.Contains("trend\tto51\top0\tfp100\tre49\t", frames);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task Posnet_form_line_error_becomes_the_drivers_error_and_closes_the_form()
    {
        // Only formline fails, with error 10; formstart-type and formend commands still get the
        // default reply.
        using var peer = PosnetPeer(cmd => cmd == "formline" ? "formline\t?10\t" : null);
        using var printer = await PosnetAsync(peer);

        var result = printer.PrintGiftCard(new GiftCard { CardNumber = "123456", Value = 50m });

        Assert.False(result.Succeded);
        Assert.Equal(10, result.Error.Number);
        // Even after the failing line, the last frame sent is formend, so the form is closed.
        Assert.StartsWith("formend\t", peer.Frames[^1][1..]);
    }

    // ---------- Novitus: ESC P params cmd texts XOR(0xFF) ESC \ ----------

    [Fact]
    public async Task Novitus_receipt_sends_checksummed_commands_and_reads_extended_status()
    {
        // Canned extended-status reply; it ends with the identification number the test expects.
        const string info = "2#X1;0;0;0;1;5;1;1;1/23.00/8.00/5.00/0.00/100.00/101.00/101.00/1/0.00/0.00/0.00/0.00/0.00/0.00/0.00/0.00/ABC1234567890";
        // A frame is complete when it is a single character (the one-byte \x1a command) or ends
        // with ESC '\'. \x1a gets a status reply whose third field is 123. Frames containing "#s"
        // get the info reply, and any other frame gets "0#Z" plus the first command code found
        // after its first two characters.
        using var peer = new PrinterPeer(f => f.Count == 1 || f[^2] == ESC && f[^1] == '\\', frame =>
            frame == "\x1a" ? ESC + "P@s0;7;123;00000000;00" + ESC + "\\"
            : ESC + "P" + (frame.Contains("#s") ? info : "0#Z" + Regex.Match(frame[2..], @"[$#@][a-z]").Value) + ESC + "\\");
        var tcp = new Novitus.Services.TcpCommunicationService();
        Assert.True(await tcp.InitializeAsync(IPAddress.Loopback, peer.Port, IPAddress.Loopback));
        using var printer = new Novitus.FiscalizationService(tcp, PageCoding.DrukarkaWindows1250);

        var result = printer.PrintReceipt(MilkForCash());

        Assert.True(result.Succeded);
        Assert.Equal("ABC1234567890", result.Result.IdentificationNumber);
        // 123 appears only in the reply to \x1a, so the receipt number is read from that reply.
        Assert.Equal(123, result.Result.LastReceiptNumber);
        // Rebuilds a framed command: the checksum is the XOR of every data character starting from
        // 0xFF, written as two uppercase hex digits.
        string Framed(string data) => ESC + "P" + data + data.Aggregate(0xFF, (x, c) => x ^ c).ToString("X2") + ESC + "\\";
        Assert.Contains(Framed("1$h"), peer.Frames);
        // Name, quantity and rate letter are separated by CR, followed by price and value, each
        // ending in '/'.
        Assert.Contains(Framed("1$lMleko\r2\rA/3.49/6.98/"), peer.Frames);
        // The one-byte status query is the last thing sent.
        Assert.Equal("\x1a", peer.Frames[^1]);
    }

    // ---------- Elzab STX: STX nr FS pola CRC16(0xA001) ETX ----------

    private static PrinterPeer ElzabPeer(Func<int, string> answer) => new(f => f[^1] == ETX, frame =>
    {
        // The command number is the text between STX and the first FS.
        var number = int.Parse(frame[1..frame.IndexOf(FS)]);
        // A null answer leaves the error-and-data part empty; "0000" sits in the checksum slot.
        return STX + number.ToString() + FS + (answer(number) ?? "") + "0000" + ETX;
    });

    private static async Task<Elzab.FiscalizationService> ElzabAsync(PrinterPeer peer, bool throwOnPrinterError = false)
    {
        var tcp = new Elzab.Services.TCPCommunicationService();
        Assert.True(await tcp.InitializeAsync(IPAddress.Loopback, peer.Port, IPAddress.Loopback));
        // throwOnPrinterError defaults to false here, so printer errors come back inside the
        // result instead of as exceptions.
        return new Elzab.FiscalizationService(tcp, PageCoding.DrukarkaWindows1250, new Elzab.Services.ResponseParser(), throwOnPrinterError);
    }

    /// <summary>
    /// Command 4 answers with unique number ABC123 and command 3 with last receipt number 45, both
    /// after GS. Other commands get a reply with no data.
    /// </summary>
    private static string ElzabCounters(int number) => number switch { 4 => GS + "ABC123", 3 => GS + "45", _ => null };

    [Fact]
    public async Task Elzab_receipt_sends_crc_framed_fields_and_reads_counters()
    {
        var encoding = new Elzab.Services.EncodingService(PageCoding.DrukarkaWindows1250);
        // Pins the checksum routine against the same nine fixed digits before whole frames are
        // compared.
        Assert.Equal("BB3D", encoding.ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));

        using var peer = ElzabPeer(ElzabCounters);
        using var printer = await ElzabAsync(peer);
        var result = printer.PrintReceipt(MilkForCash());

        Assert.True(result.Succeded);
        Assert.Equal(45, result.Result.LastReceiptNumber);
        Assert.Equal("ABC123", result.Result.IdentificationNumber);
        // Fields are A name, B quantity, C rate letter, D price and E value, with decimals written
        // using a comma and two places. Optional fields that are absent are left out entirely.
        var payload = $"11{FS}AMleko{RS}B2,00{RS}CA{RS}D3,49{RS}E6,98";
        Assert.Equal(STX + payload + encoding.ComputeChecksum(Encoding.ASCII.GetBytes(payload)) + ETX, peer.Frames[2]);
        // Command 4 is sent by the constructor before the receipt, and the counters query 3 comes
        // after the end command.
        Assert.Equal(new[] { "4", "10", "11", "14", "15", "3" }, peer.Frames.Select(x => x[1..x.IndexOf(FS)]));
        Assert.Equal($"{STX}4{FS}0917{ETX}", peer.Frames[0]); // CRC poniżej 0x1000 też w czterech cyfrach
        // The end command carries A total 6.98, B packages 0.00, C given 10.00 and D change 3.02.
        Assert.StartsWith($"{STX}15{FS}A6,98{RS}B0,00{RS}C10,00{RS}D3,02", peer.Frames[4]);
    }

    [Fact]
    public async Task Elzab_error_answer_cancels_the_receipt_and_becomes_the_drivers_error()
    {
        // The line command 11 is answered with error code 9, while the counters still answer
        // normally.
        using var peer = ElzabPeer(number => number == 11 ? "9" : ElzabCounters(number));
        using var printer = await ElzabAsync(peer);
        var result = printer.PrintReceipt(MilkForCash());

        Assert.False(result.Succeded);
        Assert.Equal(9, result.Error.Number);
        Assert.Equal("Nieznana stawka PTU", result.Error.Description);
        // After the error the driver sends cancel 17 as its last frame.
        Assert.StartsWith($"{STX}17{FS}", peer.Frames[^1]);

        using var throwingPeer = ElzabPeer(number => number == 11 ? "9" : ElzabCounters(number));
        using var throwing = await ElzabAsync(throwingPeer, throwOnPrinterError: true);
        // With throwing enabled the exception escapes PrintReceipt, but the cancel is still sent
        // first, as the next assert shows.
        Assert.Throws<Elzab.Exceptions.ElzabResponseException>(() => throwing.PrintReceipt(MilkForCash()));
        Assert.StartsWith($"{STX}17{FS}", throwingPeer.Frames[^1]);
    }

    [Fact]
    public async Task Elzab_vat_rates_map_exempt_and_unused_markers()
    {
        // Rates A to D are numeric, E is "=" and F and G are "?". The test expects "=" to come out
        // exempt and "?" to come out unused.
        using var peer = ElzabPeer(number => number == 1 ? $"{GS}AA23,00{RS}B8,00{RS}C5,00{RS}D0,00{RS}E={RS}F?{RS}G?" : ElzabCounters(number));
        using var printer = await ElzabAsync(peer);
        var rates = printer.GetVatRatesList();

        Assert.True(rates.Succeded);
        Assert.Equal(23m, rates.Result[PTU.A].Value);
        Assert.Equal(VatRate.ZW, rates.Result[PTU.E]);
        Assert.Equal(VatRate.NotUsed, rates.Result[PTU.G]);
    }
}
