/*
 * Assembles the full settings of one workstation from three repository calls. The calls check that
 * the Workstation row exists, read a settings row through one stored procedure, and read the
 * additional payment method rows through another. The flat settings columns are regrouped into
 * nested records: receipt and invoice document settings, cash, card and gift card settings, a list
 * of additional payment settings, and standalone warehouse document settings. A missing
 * workstation gives NOT_FOUND, but a missing settings row does not.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Workstations.Queries;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features.Workstations.Responses;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Workstations.Queries
{
	public class RetrieveWorkstationSettingsByIdQueryHandler : IRequestHandler<RetrieveWorkstationSettingsByIdQuery, IResult<RetrieveWorkstationSettingsByIdQuery.Response>>
	{
		private readonly DapperRepository dapperRepository;

		public RetrieveWorkstationSettingsByIdQueryHandler(DapperRepository dapperRepository)
		{
			this.dapperRepository = dapperRepository;
		}

		public async Task<IResult<RetrieveWorkstationSettingsByIdQuery.Response>> Handle(RetrieveWorkstationSettingsByIdQuery request, CancellationToken cancellationToken)
		{
			// The existence check runs first, so an unknown Id yields NOT_FOUND instead of a
			// response built from default settings.
			var checkResult = await dapperRepository.RetrieveAsync<Workstation>(request.Id);
			if (checkResult == null)
			{
				return Result<RetrieveWorkstationSettingsByIdQuery.Response>.Fail(ErrorCode.NOT_FOUND);
			}

			// When the procedure returns no settings row, a new WorkstationSettings holding only
			// the request Id is used instead. Every grouped record below then gets that type's
			// default field values, and the handler still succeeds. For example, a workstation
			// with Id 7 and no saved settings returns all defaults.
			var result = await dapperRepository.RetrieveAsync<WorkstationSettings>("pos.WorkstationSettings_RetrieveByWorkstationId",
					[
							new SqlParameter("WorkstationId", System.Data.SqlDbType.Int)
							{
								Value = request.Id
							}
					]
				)
				?? new WorkstationSettings() { WorkstationId = request.Id };

			// This call has no null fallback, and the Select below runs on its result directly.
			// The repository therefore has to return a list, possibly empty, for a workstation
			// with no additional payment methods.
			var additionalPaymentMethodSettingsResult = await dapperRepository.RetrieveListAsync<WorkstationAdditionalPaymentMethodSettings>("pos.WorkstationAdditionalPaymentMethodSettings_RetrieveByWorkstationId",
					[
							new SqlParameter("WorkstationId", System.Data.SqlDbType.Int)
							{
								Value = request.Id
							}
					]
				);

			// Cash and card settings pass null for Id and AdditionalPaymentMethodId because they
			// come from fixed columns of the settings row, while each additional entry keeps its
			// own row Id and method Id. The gift card DepartmentId is taken from the gift card
			// warehouse document department column. IssueWarehouseDocumentEnable is passed on as a
			// single flag next to the standalone warehouse document record.
			return Result<RetrieveWorkstationSettingsByIdQuery.Response>.Success(
				new RetrieveWorkstationSettingsByIdQuery.Response(
					WarehouseId: result.WarehouseId,
					SalePriceTypeId: result.SalePriceTypeId,
					ReceiptDocumentSettings: new RetrieveWorkstationSettingsByIdQuery.Response.DocumentSettings(
						DocumentTypeId: result.ReceiptDocumentTypeId,
						DocumentSerieId: result.ReceiptDocumentSerieId,
						DepartmentId: result.ReceiptDepartmentId,
						PaymentRegistryId: result.ReceiptPaymentRegistryId,
						PaymentFormId: result.ReceiptPaymentFormId,
						KindId: result.ReceiptKindId,
						CatalogId: result.ReceiptCatalogId,
						MarkerId: result.ReceiptMarkerId
					),

					InvoiceDocumentSettings: new RetrieveWorkstationSettingsByIdQuery.Response.DocumentSettings(
						DocumentTypeId: result.InvoiceDocumentTypeId,
						DocumentSerieId: result.InvoiceDocumentSerieId,
						DepartmentId: result.InvoiceDepartmentId,
						PaymentRegistryId: result.InvoicePaymentRegistryId,
						PaymentFormId: result.InvoicePaymentFormId,
						KindId: result.InvoiceKindId,
						CatalogId: result.InvoiceCatalogId,
						MarkerId: result.InvoiceMarkerId
					),
					CashPaymentSettings: new RetrieveWorkstationSettingsByIdQuery.Response.PaymentMethodSettings(
						Id: null,
						AdditionalPaymentMethodId: null,
						PaymentDocumentTypeId: result.PaymentCashDocumentTypeId,
						PaymentDocumentSerieId: result.PaymentCashDocumentSerieId,
						WithdrawalDocumentTypeId: result.WithdrawalCashDocumentTypeId,
						WithdrawalDocumentSerieId: result.WithdrawalCashDocumentSerieId,
						RegistryId: result.CashRegistryId,
						PaymentFormId: result.CashPaymentFormId
					),
					CardPaymentSettings: new RetrieveWorkstationSettingsByIdQuery.Response.PaymentMethodSettings(
						Id: null,
						AdditionalPaymentMethodId: null,
						PaymentDocumentTypeId: result.PaymentCardDocumentTypeId,
						PaymentDocumentSerieId: result.PaymentCardDocumentSerieId,
						WithdrawalDocumentTypeId: result.WithdrawalCardDocumentTypeId,
						WithdrawalDocumentSerieId: result.WithdrawalCardDocumentSerieId,
						RegistryId: result.CardRegistryId,
						PaymentFormId: result.CardPaymentFormId
					),

					GiftCardsSettings: new RetrieveWorkstationSettingsByIdQuery.Response.GiftCardSettings(
						Id: null,
						DepartmentId: result.GiftCardWarehouseDocumentDepartmentId,
						PaymentDocumentTypeId: result.GiftCardPaymentDocumentTypeId,
						PaymentDocumentSerieId: result.GiftCardPaymentDocumentSerieId,
						WarehouseDocumentTypeId: result.GiftCardWarehouseDocumentTypeId,
						WarehouseDocumentSerieId: result.GiftCardWarehouseDocumentSerieId,
						RegistryId: result.GiftCardRegistryId,
						PaymentFormId: result.GiftCardPaymentFormId),

					AdditionalPaymentSettings: additionalPaymentMethodSettingsResult.Select(x =>
						new RetrieveWorkstationSettingsByIdQuery.Response.PaymentMethodSettings(
							Id: x.Id,
							AdditionalPaymentMethodId: x.AdditionalPaymentMethodId,
							PaymentDocumentTypeId: x.PaymentDocumentTypeId,
							PaymentDocumentSerieId: x.PaymentDocumentSerieId,
							WithdrawalDocumentTypeId: x.WithdrawalDocumentTypeId,
							WithdrawalDocumentSerieId: x.WithdrawalDocumentSerieId,
							RegistryId: x.RegistryId,
							PaymentFormId: x.PaymentFormId
						))
						.ToList(),

					IssueWarehouseDocumentEnable: result.IssueWarehouseDocumentEnable,
					StandaloneWarehouseDocumentSettings: new RetrieveWorkstationSettingsByIdQuery.Response.WarehouseDocumentSettings(
						DocumentTypeId: result.StandaloneWarehouseDocumentTypeId,
						DocumentSerieId: result.StandaloneWarehouseDocumentSerieId,
						DepartmentId: result.StandaloneWarehouseDocumentDepartmentId,
						KindId: result.StandaloneWarehouseDocumentKindId,
						CatalogId: result.StandaloneWarehouseDocumentCatalogId,
						MarkerId: result.StandaloneWarehouseDocumentMarkerId
					)
				)
			);
		}
	}
}
