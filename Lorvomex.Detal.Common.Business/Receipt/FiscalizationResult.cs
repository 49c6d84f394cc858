/*
 * Outcome of fiscalizing a receipt: success flag, fiscal and printer numbers, and an optional
 * error number that defaults to null.
 */
namespace Lorvomex.Detal.Common.Business.Receipt;

public record FiscalizationResult(bool IsSuccess, int? FiscalNumber, string? FiscalPrinterNumber, int? ErrorNumber = default)
{
    public bool IsSuccess { get; init; } = IsSuccess;
    public int? FiscalNumber { get; init; } = FiscalNumber;
    public string? FiscalPrinterNumber { get; init; } = FiscalPrinterNumber;
    public int? ErrorNumber { get; init; } = ErrorNumber;
}
