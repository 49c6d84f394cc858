/*
 * Defines a MediatR request that asks for a workstation's sales settings by integer id, and the
 * immutable records its reply is built from. Sending it yields an IResult wrapping Response, which
 * groups nullable ids for receipts, invoices, cash, card, gift cards, extra payment methods and an
 * optional standalone warehouse document.
 */
using System;
using System.Collections.Generic;

using MediatR;

using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;

using LorvomexEnums = Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Application.Features.Workstations.Queries;

public record RetrieveWorkstationSettingsByIdQuery(int Id) : IRequest<IResult<RetrieveWorkstationSettingsByIdQuery.Response>>
{
	public record Response(
		int? WarehouseId,
		LorvomexEnums.SalePriceType? SalePriceTypeId,
		Response.DocumentSettings ReceiptDocumentSettings,
		Response.DocumentSettings InvoiceDocumentSettings,
		Response.PaymentMethodSettings CashPaymentSettings,
		Response.PaymentMethodSettings CardPaymentSettings,
		Response.GiftCardSettings GiftCardsSettings,
		IReadOnlyList<Response.PaymentMethodSettings> AdditionalPaymentSettings,
		bool IssueWarehouseDocumentEnable,
		Response.WarehouseDocumentSettings? StandaloneWarehouseDocumentSettings = null
	)
	{
		/// <summary>
		/// Redeclaring the positional property lets the constructor turn a null list into an empty
		/// array. An object initializer or with-expression sets the init accessor directly and
		/// skips that substitution.
		/// </summary>
		public IReadOnlyList<PaymentMethodSettings> AdditionalPaymentSettings { get; init; } =
			AdditionalPaymentSettings ?? Array.Empty<PaymentMethodSettings>();

		public record DocumentSettings(
			int? DocumentTypeId,
			int? DocumentSerieId,
			int? DepartmentId,
			int? PaymentRegistryId,
			int? PaymentFormId,
			int? KindId,
			int? CatalogId,
			int? MarkerId
		);

		public record PaymentMethodSettings(
			int? Id,
			int? AdditionalPaymentMethodId,
			int? PaymentDocumentTypeId,
			int? PaymentDocumentSerieId,
			int? WithdrawalDocumentTypeId,
			int? WithdrawalDocumentSerieId,
			int? RegistryId,
			int? PaymentFormId = default
		);

		public record GiftCardSettings(
			int? Id,
			int? DepartmentId,
			int? PaymentDocumentTypeId,
			int? PaymentDocumentSerieId,
			int? WarehouseDocumentTypeId,
			int? WarehouseDocumentSerieId,
			int? RegistryId,
			int? PaymentFormId = default
		);

		/// <summary>
		/// Holds the same fields as DocumentSettings minus the payment registry and payment form
		/// ids. Response holds null here unless a value is passed.
		/// </summary>
		public record WarehouseDocumentSettings(
			int? DocumentTypeId,
			int? DocumentSerieId,
			int? DepartmentId,
			int? KindId,
			int? CatalogId,
			int? MarkerId
		);
	}
}
