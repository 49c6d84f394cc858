/*
 * Builds the settings response for the workstation that the current request is resolved to.
 * ICurrentWorkstationService supplies that workstation; when it is null the handler returns an
 * UNAUTHORIZED failure before touching the cache. Otherwise IWorkstationCache is asked for the
 * settings by the workstation's Id, and every field is copied by hand into a flat response, with
 * additional payment entries converted one for one.
 */
using AutoMapper;
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Workstations.Queries;
using Lorvomex.Detal.Server.Application.Features.Workstations.Responses;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Workstations.Queries
{
	public class RetrieveCurrentWorkStationSettingsQueryHandler : IRequestHandler<RetrieveCurrentWorkStationSettingsQuery, IResult<RetrieveCurrentWorkStationSettingsQueryResponse>>
	{
		/// <summary>
		/// Resolves the workstation for the caller; a null from it is the handler's only failure
		/// path.
		/// </summary>
		private readonly ICurrentWorkstationService currentWorkStationService;
		/// <summary>
		/// Source of settings keyed by workstation Id; it is read only after a workstation has been
		/// resolved.
		/// </summary>
		private readonly IWorkstationCache workstationCache;
		private readonly IMapper mapper;

		public RetrieveCurrentWorkStationSettingsQueryHandler(
			ICurrentWorkstationService currentWorkStationService,
			IWorkstationCache workstationCache,
			IMapper mapper)
		{
			this.currentWorkStationService = currentWorkStationService;
			this.workstationCache = workstationCache;
			this.mapper = mapper;
		}

		/// <summary>
		/// The checks run in a fixed order: resolve the workstation, stop on null, then read the
		/// cached settings by its Id.
		/// </summary>
		public async Task<IResult<RetrieveCurrentWorkStationSettingsQueryResponse>> Handle(RetrieveCurrentWorkStationSettingsQuery request, CancellationToken cancellationToken)
		{
			var currentWorkstation = currentWorkStationService.Workstation();

			// A null workstation means the caller could not be tied to any workstation, so the
			// handler fails with the message and UNAUTHORIZED code instead of looking up settings
			// with no Id.
			if (currentWorkstation == null)
			{
				return Result<RetrieveCurrentWorkStationSettingsQueryResponse>.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
			}

			// Every line that follows dereferences result, so GetSettings has to return an object
			// for any Id that reaches this point, or a NullReferenceException is thrown.
			var result = await workstationCache.GetSettings(currentWorkstation.Id);

			// Each cached field is copied under the same name, so a field added to the cached
			// settings type appears in the response only once it is added here.
			// AdditionalPaymentSettings uses ?.ConvertAll: a null list stays null instead of
			// becoming empty, and each entry becomes a new AdditionalPayment with its seven fields
			// copied. For example, two cached entries give two response entries in the same order.
			return Result<RetrieveCurrentWorkStationSettingsQueryResponse>.Success(
				new RetrieveCurrentWorkStationSettingsQueryResponse()
				{
					WarehouseId = result.WarehouseId,
					SalePriceTypeId = result.SalePriceTypeId,
					ReceiptDocumentTypeId = result.ReceiptDocumentTypeId,
					ReceiptDocumentSerieId = result.ReceiptDocumentSerieId,
					ReceiptDepartmentId = result.ReceiptDepartmentId,
					ReceiptPaymentRegistryId = result.ReceiptPaymentRegistryId,
					ReceiptPaymentFormId = result.ReceiptPaymentFormId,
					ReceiptKindId = result.ReceiptKindId,
					ReceiptCatalogId = result.ReceiptCatalogId,
					ReceiptMarkerId = result.ReceiptMarkerId,
					InvoiceDocumentTypeId = result.InvoiceDocumentTypeId,
					InvoiceDocumentSerieId = result.InvoiceDocumentSerieId,
					InvoiceDepartmentId = result.InvoiceDepartmentId,
					InvoicePaymentRegistryId = result.InvoicePaymentRegistryId,
					InvoicePaymentFormId = result.InvoicePaymentFormId,
					InvoiceKindId = result.InvoiceKindId,
					InvoiceCatalogId = result.InvoiceCatalogId,
					InvoiceMarkerId = result.InvoiceMarkerId,
					PaymentCashDocumentTypeId = result.PaymentCashDocumentTypeId,
					PaymentCashDocumentSerieId = result.PaymentCashDocumentSerieId,
					WithdrawalCashDocumentTypeId = result.WithdrawalCashDocumentTypeId,
					WithdrawalCashDocumentSerieId = result.WithdrawalCashDocumentSerieId,
					CashRegistryId = result.CashRegistryId,
					CashPaymentFormId = result.CashPaymentFormId,
					PaymentCardDocumentTypeId = result.PaymentCardDocumentTypeId,
					PaymentCardDocumentSerieId = result.PaymentCardDocumentSerieId,
					WithdrawalCardDocumentTypeId = result.WithdrawalCardDocumentTypeId,
					WithdrawalCardDocumentSerieId = result.WithdrawalCardDocumentSerieId,
					CardRegistryId = result.CardRegistryId,
					CardPaymentFormId = result.CardPaymentFormId,
					GiftCardRegistryId = result.GiftCardRegistryId,
					GiftCardPaymentFormId = result.GiftCardPaymentFormId,
					GiftCardPaymentDocumentTypeId = result.GiftCardPaymentDocumentTypeId,
					GiftCardPaymentDocumentSerieId = result.GiftCardPaymentDocumentSerieId,
					GiftCardWarehouseDocumentTypeId = result.GiftCardWarehouseDocumentTypeId,
					GiftCardWarehouseDocumentSerieId = result.GiftCardWarehouseDocumentSerieId,
					GiftCardWarehouseDocumentDepartmentId = result.GiftCardWarehouseDocumentDepartmentId,
					AdditionalPaymentSettings = result.AdditionalPaymentSettings?.ConvertAll(x =>
						new RetrieveCurrentWorkStationSettingsQueryResponse.AdditionalPayment()
						{
							AdditionalPaymentMethodId = x.AdditionalPaymentMethodId,
							PaymentDocumentTypeId = x.PaymentDocumentTypeId,
							PaymentDocumentSerieId = x.PaymentDocumentSerieId,
							WithdrawalDocumentTypeId = x.WithdrawalDocumentTypeId,
							WithdrawalDocumentSerieId = x.WithdrawalDocumentSerieId,
							RegistryId = x.RegistryId,
							PaymentFormId = x.PaymentFormId
						})
				}
			);
		}
	}
}
