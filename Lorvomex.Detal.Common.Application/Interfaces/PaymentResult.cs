using zaltelin.Fiscalization.Abstractions.Models;

namespace Lorvomex.Detal.Common.Application.Interfaces;

/// <summary>Wynik operacji na terminalu płatniczym</summary>
public class PaymentResult
{
    /// <summary>
    /// Read Succedeed first. FailedType and FailedDetails are nullable and their being null does
    /// not mean success.
    /// </summary>
    public bool Succedeed { get; set; }
    public PaymentFailedType? FailedType { get; set; }
    public string? FailedDetails { get; set; }
    public TerminalPaymentDetails? TerminalData { get; set; }
}

/// <summary>Wynik pobrania raportu dobowego z terminala</summary>
public class DailyReportResult
{
    public bool Succedeed { get; set; }
    public PaymentFailedType? FailedType { get; set; }
    public string? FailedDetails { get; set; }
    /// <summary>
    /// Null when the report could not be read. Check Succedeed.
    /// </summary>
    public TerminalDailyRaportData? TerminalDailyRaportData { get; set; }
}

/// <summary>Komunikat o stanie operacji na terminalu</summary>
public class PaymentStatusMessage
{
    public string? Message { get; set; }
    /// <summary>
    /// Marks text that is long.
    /// </summary>
    public bool IsLongMessage { get; set; }
}
