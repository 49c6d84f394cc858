/*
 * Answers whether the current workstation may use a given additional payment method, returning
 * success or a failure with a specific error code. The checks run in a fixed order: identify the
 * workstation, read the global feature switch, find the workstation's entry for the requested
 * method, then confirm that entry's registry and document ids are complete. The first check that
 * fails decides the result. Global settings come from the common cache, and per-workstation
 * settings come from the workstation cache, keyed by the workstation id.
 */
using MediatR;

using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;

using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries
{
	public class CheckAdditionalPaymentConfigurationQueryHandler : IRequestHandler<CheckAdditionalPaymentConfigurationQuery, IResult>
	{
		private readonly ICommonCache commonCache;

		private readonly IWorkstationCache workstationCache;

		private readonly ICurrentWorkstationService currentWorkstationService;

		public CheckAdditionalPaymentConfigurationQueryHandler(ICommonCache commonCache, IWorkstationCache workstationCache,
			ICurrentWorkstationService currentWorkstationService)
		{
			this.commonCache = commonCache;

			this.workstationCache = workstationCache;

			this.currentWorkstationService = currentWorkstationService;
		}

		public async Task<IResult> Handle(CheckAdditionalPaymentConfigurationQuery request, CancellationToken cancellationToken)
		{
			// The workstation is resolved first because its Id is needed later to look up
			// workstation settings; without it the request is rejected as unauthorized.
			var currentWorkstation = this.currentWorkstationService.Workstation();

			if (currentWorkstation is null)
			{
				return await Result.FailAsync("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);
			}

			var settings = await this.commonCache.GetSettings();

			// Only an explicit false blocks here: if the setting is absent or its value is null,
			// the comparison with false is false and the checks continue.
			if (settings.Get(Setting.ADDITIONAL_PAYMENT_METHOD_ENABLE)?.ValueBool == false)
			{
				return await Result.FailAsync("Voucher configuration is disabled", ErrorCode.ADDITIONAL_PAYMENT_CONFIGURATION_DISABLED);
			}

			var workstationSettings = await this.workstationCache.GetSettings(currentWorkstation.Id);
			// Entries are matched on the method id from the request; if several entries share that
			// id, the first one is used.
			var additionalPayment = workstationSettings.AdditionalPaymentSettings
				.FirstOrDefault(x => x.AdditionalPaymentMethodId == request.AdditionalPaymentMethodId);

			// Voucher configuration not found.
			if (additionalPayment is null)
			{
				return await Result.FailAsync("Voucher configuration not found", ErrorCode.ADDITIONAL_PAYMENT_CONFIGURATION_NOT_FOUND);
			}

			// Voucher configuration settings not found.
			if (additionalPayment.RegistryId is null
				|| additionalPayment.PaymentDocumentSerieId is null
				|| additionalPayment.PaymentDocumentTypeId is null
				|| additionalPayment.WithdrawalDocumentSerieId is null
				|| additionalPayment.WithdrawalDocumentTypeId is null)
			{
				// All five ids must be present, so one null id fails the whole check, for example
				// a set payment serie with a null withdrawal type.
				return await Result.FailAsync("Voucher configuration settings not found", ErrorCode.ADDITIONAL_PAYMENT_CONFIGURATION_SETTINGS_NOT_FOUND);
			}

			return await Result.SuccessAsync();
		}
	}
}
