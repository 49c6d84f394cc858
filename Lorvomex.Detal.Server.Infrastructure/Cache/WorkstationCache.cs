/*
 * Keeps each workstation's settings in an in-memory cache. On a miss it sends
 * RetrieveWorkstationSettingsByIdQuery through MediatR and flattens the response into a
 * WorkstationSettings object. Entries are keyed by workstation id, so ClearSettings and
 * RefreshSettings affect only that workstation. RefreshSettings has to clear before reading,
 * because GetSettings returns any entry still present without querying.
 * PaymentCharacteristicsFactory reads payment document settings from these cached objects.
 */
using MediatR;
using Microsoft.Extensions.Caching.Memory;
using Lorvomex.Detal.Server.Application.Features.Workstations.Queries;
using Lorvomex.Detal.Server.Infrastructure.Exceptions;
using Lorvomex.Detal.Server.Shared;
using WellKnown = Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.CacheEntities;

namespace Lorvomex.Detal.Server.Infrastructure.Cache;
public class WorkstationCache : IWorkstationCache
{
    private readonly IMemoryCache memoryCache;
    private readonly IMediator mediator;

    public WorkstationCache(IMemoryCache memoryCache, IMediator mediator)
    {
        this.memoryCache = memoryCache;
        this.mediator = mediator;
    }

    /// <summary>
    /// On a hit, the cached object is returned without any query, and on a miss the factory below
    /// runs. Concurrent misses for the same id can each run it, since IMemoryCache.GetOrCreateAsync
    /// does not lock.
    /// </summary>
    public Task<WorkstationSettings> GetSettings(int workstationId)
    {
        return memoryCache.GetOrCreateAsync(WellKnown.Cache.WORKSTATION_SETTINGS(workstationId), async cacheEntry =>
        {
            // An entry expires after 15 minutes without reads, and in any case 8 hours after it
            // was created. This means settings read constantly are still reloaded at least every 8
            // hours.
            cacheEntry.SetSlidingExpiration(TimeSpan.FromMinutes(15));
            cacheEntry.SetAbsoluteExpiration(TimeSpan.FromHours(8));
            var result = await mediator.Send(new RetrieveWorkstationSettingsByIdQuery(workstationId));
            if (!result.IsSuccess)
            {
                // A failed query throws instead of returning a value, so the exception reaches the
                // caller of GetSettings or RefreshSettings.
                throw new WorkstationSettingsCacheRefreshFailedException();
            }

            // Create always returns a new object, so the factory never yields null, which the
            // trailing null-forgiving operator relies on.
            return Create(result.Data);
        })!;
    }

    public void ClearSettings(int workstationId)
    {
        // Only the cache entry is removed; a WorkstationSettings object already handed to a caller
        // keeps its old values.
        memoryCache.Remove(WellKnown.Cache.WORKSTATION_SETTINGS(workstationId));
    }

    public async Task RefreshSettings(int workstationId)
    {
        // Clearing first forces GetSettings to run the query and store fresh data. If that query
        // fails, the exception propagates to the caller.
        ClearSettings(workstationId);
        await GetSettings(workstationId);
    }

    /// <summary>
    /// Copies each nested section of the query response into flat properties. The receipt, invoice,
    /// cash, card and gift card sections are read without null checks, so each must be non-null. A
    /// null standalone warehouse section just leaves its six properties null.
    /// </summary>
    private WorkstationSettings Create(RetrieveWorkstationSettingsByIdQuery.Response source)
    {
        WorkstationSettings result = new()
        {
           WarehouseId = source.WarehouseId,
           SalePriceTypeId=source.SalePriceTypeId,

           ReceiptDocumentTypeId = source.ReceiptDocumentSettings.DocumentTypeId,
           ReceiptDocumentSerieId = source.ReceiptDocumentSettings.DocumentSerieId,
           ReceiptDepartmentId = source.ReceiptDocumentSettings.DepartmentId,
           ReceiptPaymentRegistryId = source.ReceiptDocumentSettings.PaymentRegistryId,
           ReceiptPaymentFormId = source.ReceiptDocumentSettings.PaymentFormId,
           ReceiptKindId = source.ReceiptDocumentSettings.KindId,
           ReceiptCatalogId = source.ReceiptDocumentSettings.CatalogId,
           ReceiptMarkerId = source.ReceiptDocumentSettings.MarkerId,

           InvoiceDocumentTypeId = source.InvoiceDocumentSettings.DocumentTypeId,
           InvoiceDocumentSerieId = source.InvoiceDocumentSettings.DocumentSerieId,
           InvoiceDepartmentId = source.InvoiceDocumentSettings.DepartmentId,
           InvoicePaymentRegistryId = source.InvoiceDocumentSettings.PaymentRegistryId,
           InvoicePaymentFormId = source.InvoiceDocumentSettings.PaymentFormId,
           InvoiceKindId = source.InvoiceDocumentSettings.KindId,
           InvoiceCatalogId = source.InvoiceDocumentSettings.CatalogId,
           InvoiceMarkerId = source.InvoiceDocumentSettings.MarkerId,

           PaymentCashDocumentTypeId = source.CashPaymentSettings.PaymentDocumentTypeId,
           PaymentCashDocumentSerieId = source.CashPaymentSettings.PaymentDocumentSerieId,
           WithdrawalCashDocumentTypeId = source.CashPaymentSettings.WithdrawalDocumentTypeId,
           WithdrawalCashDocumentSerieId = source.CashPaymentSettings.WithdrawalDocumentSerieId,
           CashRegistryId = source.CashPaymentSettings.RegistryId,
           CashPaymentFormId = source.CashPaymentSettings.PaymentFormId,

           PaymentCardDocumentTypeId = source.CardPaymentSettings.PaymentDocumentTypeId,
           PaymentCardDocumentSerieId = source.CardPaymentSettings.PaymentDocumentSerieId,
           WithdrawalCardDocumentTypeId = source.CardPaymentSettings.WithdrawalDocumentTypeId,
           WithdrawalCardDocumentSerieId = source.CardPaymentSettings.WithdrawalDocumentSerieId,
           CardRegistryId = source.CardPaymentSettings.RegistryId,
           CardPaymentFormId = source.CardPaymentSettings.PaymentFormId,

           GiftCardRegistryId = source.GiftCardsSettings.RegistryId,
           GiftCardPaymentFormId = source.GiftCardsSettings.PaymentFormId,
           GiftCardPaymentDocumentTypeId = source.GiftCardsSettings.PaymentDocumentTypeId,
           GiftCardPaymentDocumentSerieId = source.GiftCardsSettings.PaymentDocumentSerieId,
           GiftCardWarehouseDocumentTypeId = source.GiftCardsSettings.WarehouseDocumentTypeId,
           GiftCardWarehouseDocumentSerieId = source.GiftCardsSettings.WarehouseDocumentSerieId,
           GiftCardWarehouseDocumentDepartmentId = source.GiftCardsSettings.DepartmentId,

           IssueWarehouseDocumentEnable = source.IssueWarehouseDocumentEnable,
           StandaloneWarehouseDocumentTypeId = source.StandaloneWarehouseDocumentSettings?.DocumentTypeId,
           StandaloneWarehouseDocumentSerieId = source.StandaloneWarehouseDocumentSettings?.DocumentSerieId,
           StandaloneWarehouseDocumentDepartmentId = source.StandaloneWarehouseDocumentSettings?.DepartmentId,
           StandaloneWarehouseDocumentKindId = source.StandaloneWarehouseDocumentSettings?.KindId,
           StandaloneWarehouseDocumentCatalogId = source.StandaloneWarehouseDocumentSettings?.CatalogId,
           StandaloneWarehouseDocumentMarkerId = source.StandaloneWarehouseDocumentSettings?.MarkerId,

        };

        // A null list of additional payment methods adds nothing. Each entry present is copied in
        // order, duplicates included, and PaymentCharacteristicsFactory later resolves duplicates
        // by taking the first match.
        if (source.AdditionalPaymentSettings != null)
        {
            foreach (RetrieveWorkstationSettingsByIdQuery.Response.PaymentMethodSettings conf in source.AdditionalPaymentSettings)
            {
                result.AdditionalPaymentSettings.Add(new WorkstationSettings.AdditionalPayment()
                {
                    AdditionalPaymentMethodId = conf.AdditionalPaymentMethodId,
                    PaymentDocumentTypeId = conf.PaymentDocumentTypeId,
                    PaymentDocumentSerieId = conf.PaymentDocumentSerieId,
                    WithdrawalDocumentTypeId = conf.WithdrawalDocumentTypeId,
                    WithdrawalDocumentSerieId = conf.WithdrawalDocumentSerieId,
                    RegistryId = conf.RegistryId,
                    PaymentFormId = conf.PaymentFormId
                });

            }
        }

        return result;
    }
}
