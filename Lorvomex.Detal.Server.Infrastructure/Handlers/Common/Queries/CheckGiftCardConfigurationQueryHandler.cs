/*
 * Reports whether gift cards can be used at the current workstation. It follows the same step
 * order as the additional payment check: identify the workstation, read the global gift card
 * switch, load that workstation's settings, then require every gift card registry, payment
 * document and warehouse document id. Here the ids sit directly on the workstation settings rather
 * than on a per-method entry. A missing settings object is reported before the field checks run.
 */
using MediatR;

using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;

using System.Threading;
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries
{
	public class CheckGiftCardConfigurationQueryHandler : IRequestHandler<CheckGiftCardConfigurationQuery, IResult>
	{
		private readonly ICommonCache commonCache;

		private readonly IWorkstationCache workstationCache;

		private readonly ICurrentWorkstationService currentWorkstationService;

		public CheckGiftCardConfigurationQueryHandler(ICommonCache commonCache, IWorkstationCache workstationCache,
			ICurrentWorkstationService currentWorkstationService)
		{
			this.commonCache = commonCache;

			this.workstationCache = workstationCache;

			this.currentWorkstationService = currentWorkstationService;
		}

		public async Task<IResult> Handle(CheckGiftCardConfigurationQuery request, CancellationToken cancellationToken)
		{
			// Without a recognized workstation there is no id to load settings by, so the request
			// ends as unauthorized.
			var currentWorkstation = this.currentWorkstationService.Workstation();

			if (currentWorkstation is null)
			{
				return await Result.FailAsync("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);
			}

			var settings = await this.commonCache.GetSettings();

			// A missing setting or a null value lets the check proceed; only an explicit false
			// stops it.
			if (settings.Get(Setting.GIFT_CARD_ENABLE)?.ValueBool == false)
			{
				return await Result.FailAsync("Gift card configuration is disabled", ErrorCode.GIFT_CARD_CONFIGURATION_DISABLED);
			}

			var workstationSettings = await this.workstationCache.GetSettings(currentWorkstation.Id);

			// Workstation configuration not found.
			if (workstationSettings is null)
			{
				return await Result.FailAsync("Workstation configuration not found", ErrorCode.GIFT_CARD_CONFIGURATION_NOT_FOUND);
			}

			// Gift card configuration settings not found.
			if (workstationSettings.GiftCardRegistryId is null
				|| workstationSettings.GiftCardPaymentDocumentSerieId is null
				|| workstationSettings.GiftCardPaymentDocumentTypeId is null
				|| workstationSettings.GiftCardWarehouseDocumentDepartmentId is null
				|| workstationSettings.GiftCardWarehouseDocumentTypeId is null
				|| workstationSettings.GiftCardWarehouseDocumentSerieId is null)
			{
				// Six ids must all be set: the registry, the payment document serie and type, and
				// the warehouse document department, type and serie.
				return await Result.FailAsync("Gift card configuration settings not found", 71404);
			}

			return await Result.SuccessAsync();
		}
	}
}
