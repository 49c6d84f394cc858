/*
 * Immutable request pairing a fiscal number with a printer number; Id is init-only and set
 * separately from the positional constructor.
 */
namespace Lorvomex.Detal.Server.Application.Features.Sales.Commands;

public record FiscalizeInvoiceCommand(
        int FiscalNumber,
        string FiscalPrinterNumber) : IRequest<IResult>
{
    public int Id { get; init; }
}
