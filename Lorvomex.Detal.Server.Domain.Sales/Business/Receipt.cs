/*
 * Sale receipt data: buyer, tax identifiers, net, VAT and gross totals, price type and positions.
 */
using Lorvomex.Detal.Server.Domain.Sales.Business.Values;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Sales.Business;

/// <summary>
/// Record equality compares Positions with the list's own Equals, not item by item.
/// </summary>
public record Receipt(
    Guid Guid,
    int UserId,
    int FiscalNumber,
    string FiscalPrinterNumber,
    DateTime IssueDate,
    Subject Buyer,
    string Nip,
    string Pesel,
    decimal ValueNet,
    decimal ValueVat,
    decimal ValueGross,
    LorvomexEnums.SalePriceType PriceType,
    IReadOnlyList<Position> Positions,
    SalePaymentSettings? PaymentSettings = null
    );
