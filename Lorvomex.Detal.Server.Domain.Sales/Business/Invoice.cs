/*
 * Immutable sales invoice data: buyer, net, VAT and gross values, price type and positions.
 */
using Lorvomex.Detal.Server.Domain.Sales.Business.Values;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Sales.Business;

/// <summary>
/// PaymentSettings is optional and stays null unless it is supplied.
/// </summary>
public record Invoice(
	Guid Guid,
	int UserId,
	DateTime IssueDate,
	Subject Buyer,
	decimal ValueNet,
	decimal ValueVat,
	decimal ValueGross,
	LorvomexEnums.SalePriceType PriceType,
	IReadOnlyList<Position> Positions,
	SalePaymentSettings? PaymentSettings = null)
{}
