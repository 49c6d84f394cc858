/*
 * Checks the payment-terminal message services on their own: building a sale request and its
 * frame, and parsing terminal frames into phase, completion status and transaction data. Expected
 * frames are wrapped by the shared Stx helper, so each comparison covers both the content and the
 * LRC framing around it.
 */
using System.Text;
using zaltelin.Payments.PePUDP.Enums;
using zaltelin.Payments.PePUDP.Exceptions;
using zaltelin.Payments.PePUDP.Services;
using static zaltelin.Payments.Tests.Frames;

namespace zaltelin.Payments.Tests;

// PepTerminalConnection binds the terminal only by a broadcast to 255.255.255.255:5000 and keeps its address private,
// so the UDP exchange can't run on loopback; the request and status frames are checked on the services it uses.
public class PepTests
{
    [Fact]
    public void Sale_request_is_tlv_content_in_an_stx_frame_with_lrc()
    {
        var service = new PepTransactionContentService();

        // The amount 12.34 is encoded inside the TLV content; the expected string is compared
        // literally.
        var content = service.PrepareContent(TransactionType.Sell, 12.34m);

        Assert.Equal($"UP00101{FS}{FS}DF010101DF02052100001234DF0B020002", content);
        Assert.Equal(Stx(content), service.PrepareMessage(content));
        // An amount with three decimal places is rejected with PaymentAmountException instead of
        // being rounded.
        Assert.Throws<PaymentAmountException>(() => service.PrepareContent(TransactionType.Sell, 1.234m));
    }

    [Fact]
    public void Transaction_end_frame_is_parsed_and_its_lrc_checked()
    {
        // The authorization code travels as the hex of the ASCII text "123456", built here with
        // Convert.ToHexString.
        var frame = Stx($"UP0151{FS}0{FS}DF010101DF02050000001234DF03030000DFDF0406" + Convert.ToHexString(Encoding.ASCII.GetBytes("123456")));

        var data = new PepMessageParseService().Create(frame);

        Assert.True(data.IsValid);
        Assert.Equal(TransactionPhase.TransactionEnd, data.TransactionPhase);
        Assert.Equal(TransactionCompletionStatus.CompletedCorectly, data.TransactionCompletionType);
        Assert.Equal(12.34m, data.TransactionCompletionData.TransactionAmount);
        Assert.Equal("123456", data.TransactionCompletionData.AuthorizationCode);
        Assert.Equal(0xDF, data.TransactionCompletionData.STANNumber);

        // Flipping the low bit of the last byte breaks the LRC, so the same frame must then parse
        // as invalid.
        frame[^1] ^= 1;
        Assert.False(new PepMessageParseService().Create(frame).IsValid);
    }

    [Fact]
    public void Additional_data_with_a_tag_it_does_not_know_is_parsed_up_to_that_tag()
    {
        var frame = Stx($"UP0154{FS}1{FS}9A032512129F3303E0F8C8");

        // Parsing runs on a worker task, so a parser that loops on the unknown tag fails the
        // 5-second wait instead of hanging the test run.
        var parsing = Task.Run(() => new PepMessageParseService().Create(frame));

        Assert.True(parsing.Wait(TimeSpan.FromSeconds(5)));
        Assert.Equal(TransactionPhase.WaitingForAdditionalData, parsing.Result.TransactionPhase);
        // The date carried before the unknown tag is still read into AdditionalData.
        Assert.Equal(new DateTime(2025, 12, 12), parsing.Result.AdditionalData.TransactionDate);
    }
}
