/*
 * Builds a system-information snapshot from cached settings, configuration options, the licence
 * service and the common repository. Four client and account-manager settings are mandatory,
 * optional feature flags fall back to false, and available additional payment methods are listed.
 * A missing mandatory setting is signalled with a private exception that the handler catches
 * itself and turns into a Fail result carrying the SETTINGS_AREN_NOT_INITIALIZED code.
 */
using MediatR;
using Microsoft.Extensions.Options;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Domain.Common.Repositories;
using Lorvomex.Detal.Server.Infrastructure.Abstractions;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Infrastructure.Services;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries;

public class RetrieveSystemInformationQueryHandler : IRequestHandler<RetrieveSystemInformationQuery, IResult<RetrieveSystemInformationQuery.Response>>
{
    private readonly ICommonCache commonCache;
    private readonly ICommonRepository commonRepository;
    private readonly ILicenceService licenceService;
    private readonly IOptions<DemoModeOptions> demoMode;
    private readonly IOptions<AdyenTestModeOptions> adyenTestMode;

    public RetrieveSystemInformationQueryHandler(ICommonCache commonCache, ICommonRepository commonRepository, ILicenceService licenceService, IOptions<DemoModeOptions> demoMode, IOptions<AdyenTestModeOptions> adyenTestMode)
    {
        this.commonCache = commonCache;
        this.commonRepository = commonRepository;
        this.licenceService = licenceService;
        this.demoMode = demoMode;
        this.adyenTestMode = adyenTestMode;
    }

    public async Task<IResult<RetrieveSystemInformationQuery.Response>> Handle(RetrieveSystemInformationQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var settings = await this.commonCache.GetSettings();

            // Each mandatory value throws when settings is null, the setting is absent, or its
            // ValueString is null.
            var clientNumber = settings?.Get(Setting.CLIENT_NUMBER)?.ValueString ?? throw new RetrieveSystemInformationQueryException();
            var accountManagerName = settings?.Get(Setting.ACCOUNT_MANAGER_NAME)?.ValueString ?? throw new RetrieveSystemInformationQueryException();
            var accountManagerPhone = settings?.Get(Setting.ACCOUNT_MANAGER_PHONE)?.ValueString ?? throw new RetrieveSystemInformationQueryException();
            var accountManagerEmail = settings?.Get(Setting.ACCOUNT_MANAGER_EMAIL)?.ValueString ?? throw new RetrieveSystemInformationQueryException();

            // settings is already non-null here, because the client-number read would have thrown
            // first.
            var salePriceType = (settings ?? throw new RetrieveSystemInformationQueryException())
                .GetSalePriceType(LorvomexEnums.SalePriceType.Gross);

            // Demo and Adyen test modes come from bound options, and the test-licence flag comes
            // from the licence service, not from stored settings.
            var enableDemoMode = this.demoMode.Value.Enable;
            var enableAdyenTestMode = this.adyenTestMode.Value.Enable;
            var eTestLicence = this.licenceService.IsTest();

            // A missing setting and a null ValueBool both yield false, so an absent flag never
            // enables a feature.
            var enableAdditionalPaymentMethods = settings?.Get(Setting.ADDITIONAL_PAYMENT_METHOD_ENABLE)?.ValueBool ?? false;
            var enableGiftCards = settings?.Get(Setting.GIFT_CARD_ENABLE)?.ValueBool ?? false;
            var isKasaVerificationRequired = settings?.Get(Setting.REQUIRE_VERIFICATION_BEFORE_OPEN_DRAWER)?.ValueBool ?? false;
            var isIncludeDiscountPercentageInPrintout = settings?.Get(Setting.INCLUDE_CONTRACTOR_DISCOUNT_PERCENTAGE)?.ValueBool ?? false;
            var informUserAboutOutOfStockProduct = settings?.Get(Setting.INFORM_ABOUT_OUT_OF_STOCK_PTODUCT)?.ValueBool ?? false;
            var informUserAboutMissingClientCartBeforePayment = settings?.Get(Setting.INFORM_ABOUT_MISSING_CLIENT_CARD_BEFORE_PAYMENT)?.ValueBool ?? false;
            var allowIssuingWarehouseDocumentWithoutSaleDocument = settings?.Get(Setting.ALLOW_ISSUING_WAREHOUSE_DOCUMENT_WITHOUT_SALE_DOCUMENT)?.ValueBool ?? false;

            // Only methods marked IsAvailable are kept. If settings has no payment-method list,
            // the result is null, not empty.
            var additionalPaymentMethods = settings?.AdditionalPaymentMethods?
                        .Where(x => x.IsAvailable)
                        .Select(x => new RetrieveSystemInformationQuery.Response.AdditionalPaymentMethod(x.Id, x.Name))
                        .ToList();

            // All sixteen arguments are positional, so swapping two boolean flags would still
            // compile while exchanging their meanings.
            var result = new RetrieveSystemInformationQuery.Response(
                clientNumber,
                accountManagerName,
                accountManagerPhone,
                accountManagerEmail,
                salePriceType,
                enableDemoMode,
                enableAdyenTestMode,
                eTestLicence,
                enableAdditionalPaymentMethods,
                enableGiftCards,
                isKasaVerificationRequired,
                isIncludeDiscountPercentageInPrintout,
                informUserAboutOutOfStockProduct,
                informUserAboutMissingClientCartBeforePayment,
                allowIssuingWarehouseDocumentWithoutSaleDocument,
                additionalPaymentMethods);

            // Assigned after construction and loaded from the repository on each call, not from
            // the cache.
            result.VatNpSettings = await commonRepository.RetrieveNonVatPositionSettings();

            return Result<RetrieveSystemInformationQuery.Response>.Success(result);
        }
        catch (RetrieveSystemInformationQueryException)
        {
            // Only the private exception is caught, so errors from the cache, the options or the
            // repository propagate to the caller.
            return Result<RetrieveSystemInformationQuery.Response>.Fail("Settings are not initialized", (int)LorvomexEnums.ErrorCodes.SETTINGS_AREN_NOT_INITIALIZED);
        }
    }

    /// <summary>
    /// Marker type used only to jump from a missing mandatory setting to the catch block; it
    /// carries no message or data.
    /// </summary>
    private class RetrieveSystemInformationQueryException : Exception
    {
    }
}
