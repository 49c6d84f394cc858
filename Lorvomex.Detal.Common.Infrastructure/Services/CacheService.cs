/*
 * Serves reference data from an in-memory cache. That data covers VAT rates, product kinds, units
 * of measure, product groups with photos, current user permissions and workstation settings. On a
 * miss, each item is loaded through a MediatR query, and the server response is mapped to a cache
 * entity with AutoMapper. The list getters pair a 10-minute sliding expiry with a 1-hour absolute
 * cap, while group photos are cached per group and resolution for 8 hours and reloaded when their
 * stamp changes. Failed or empty permission and settings loads are evicted at once so the next
 * call queries again. Keys carry no company or user part, so one entry per key serves every caller
 * of the same IMemoryCache.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Caching.Memory;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Application.Features.Workstations.Queries;
using Lorvomex.Detal.Server.Application.Features.Workstations.Responses;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using AppUserPermission = Lorvomex.Detal.Common.Application.Models.CacheEntities.AppUserPermission;
using PhotoQuality = Lorvomex.Detal.Common.Application.WellKnown.PhotoQuality;
using ProductGroup = Lorvomex.Detal.Common.Application.Models.CacheEntities.ProductGroup;
using ProductKind = Lorvomex.Detal.Common.Application.Models.CacheEntities.ProductKind;

using UnitOfMeasure = Lorvomex.Detal.Common.Application.Models.CacheEntities.UnitOfMeasure;

namespace Lorvomex.Detal.Common.Infrastructure.Services;

/// <summary>
/// Each public getter reads through the cache, and ClearCache drops every entry, including those
/// not created here.
/// </summary>
public class CacheService : ICacheService
{
  /// <summary>
  /// Fixed cache keys, one per cached list or settings object.
  /// </summary>
  private const string VAT_RATES = "VatRates";
  private const string PRODUCT_KINDS = "ProductKinds";
  private const string UNITS_OF_MEASURE = "UnitsOfMeasure";
  private const string CURRENT_USER_PERMISSIONS = "CurrentUserPermissions";
  private const string CURRENT_WORKSTATION_SETTINGS = "CurrentWorkstationSettings";

  private readonly IMediator mediator;
  private readonly IMemoryCache memoryCache;
  private readonly IMapper mapper;
  private readonly ICurrentCompanyService currentCompanyService;

  /// <summary>
  /// Builds the photo key from the group's ErpId. Low and medium resolution use different prefixes,
  /// so both versions of one group can be cached side by side, e.g. "ProductGroupLowRes-7" and
  /// "ProductGroupMedRes-7".
  /// </summary>
  private string PRODUCT_GROUP_LOW_RES(int id) =>
    $"ProductGroupLowRes-{id}";

  private string PRODUCT_GROUP_MEDIUM_RES(int id) =>
    $"ProductGroupMedRes-{id}";

  public CacheService(IMediator mediator, IMemoryCache memoryCache, IMapper mapper, ICurrentCompanyService currentCompanyService)
  {
    this.mediator = mediator;
    this.memoryCache = memoryCache;
    this.mapper = mapper;
    this.currentCompanyService = currentCompanyService;
  }

  public async Task<IReadOnlyList<VatRate>> GetVatRates()
  {
    // The factory runs only when the key is absent, so the query and mapping happen once per cache
    // lifetime.
    return await memoryCache.GetOrCreateAsync(VAT_RATES, async cacheEntry =>
    {
      // Each read pushes the sliding expiry out by 10 minutes, but the absolute expiry still ends
      // the entry after an hour. If it is read every 5 minutes, it is still reloaded at the 1-hour
      // mark.
      cacheEntry.SetSlidingExpiration(TimeSpan.FromMinutes(10));
      cacheEntry.SetAbsoluteExpiration(TimeSpan.FromHours(1));
      var vatRates = new List<VatRate>();
      // A failed query yields an empty list, and that empty list is cached for the same period as
      // real data.
      var serverVatRates = await RetrieveVatRates();

      foreach (var vatRate in serverVatRates)
      {
        vatRates.Add(mapper.Map<VatRate>(vatRate));
      }

      return vatRates;
    });
  }

  public async Task<IReadOnlyList<ProductKind>> GetProductKinds()
  {
    // Same read-through pattern and expiry as GetVatRates, applied to product kinds.
    return await memoryCache.GetOrCreateAsync(PRODUCT_KINDS, async cacheEntry =>
    {
      cacheEntry.SetSlidingExpiration(TimeSpan.FromMinutes(10));
      cacheEntry.SetAbsoluteExpiration(TimeSpan.FromHours(1));
      var vatRates = new List<ProductKind>();
      var serverKinds = await RetrieveProductKinds();

      foreach (var kind in serverKinds)
      {
        vatRates.Add(mapper.Map<ProductKind>(kind));
      }

      return vatRates;
    });
  }

  /// <summary>
  /// The group list itself is not cached and is queried on every call; only each group's photo goes
  /// through the cache.
  /// </summary>
  public async Task<IReadOnlyList<ProductGroup>> GetProductGroups()
  {
    // The list carries a PhotoStamp per group, which is compared with the cached photo's stamp to
    // spot stale photos.
    var resultGroup = await mediator.Send(new RetrieveAllProductGroupsWithoutPhotoQuery());

    if(resultGroup.IsSuccess)
    {
      // Low resolution is the fallback when the setting query fails or the setting has no integer
      // value.
      PhotoQuality quality = PhotoQuality.LowResolution;
      var qualityResult = await mediator.Send(new Common.Application.Features.Settings.Queries.RetrieveSettingByCompanyAndGuidQuery()
      {
        CompanyId = currentCompanyService.CompanyId.Value,
        Guid = Common.Application.WellKnown.ClientSetting.CATEGORY_PHOTO_QUALITY
      });
      if (qualityResult.IsSuccess && qualityResult.Data.ValueInt != null)
      {
        // The stored integer is cast straight to PhotoQuality. Any value other than the two
        // handled members reaches the default branch and throws NotSupportedException.
        quality = (PhotoQuality)qualityResult.Data.ValueInt.Value;
      }

      switch (quality)
      {
        case PhotoQuality.LowResolution:
          return await GetProductsGroupWithLowPhotoResolution(resultGroup.Data.ProductGroups);
        case PhotoQuality.MediumResolution:
          return await GetProductsGroupWithMediumPhotoResolution(resultGroup.Data.ProductGroups);
        default:
          throw new NotSupportedException();
      }
    }
    // A failed list query returns an empty list, and no photo lookups are made.
    return new List<ProductGroup>();
  }

  /// <summary>
  /// Pairs each group from the list with its low-resolution photo, reusing cached photos whose
  /// stamp still matches.
  /// </summary>
  private async Task<List<ProductGroup>> GetProductsGroupWithLowPhotoResolution(IReadOnlyList<RetrieveAllProductGroupsWithoutPhotoQueryResponse.ProductGroup> productGroups)
  {
    List<ProductGroup> groupList = new List<ProductGroup>();

    foreach (var productGroup in productGroups)
    {
      // On a miss, the photo query result is cached for 8 hours. A failed query caches null, which
      // the check below treats as stale.
      var lowResolution = await memoryCache.GetOrCreateAsync(PRODUCT_GROUP_LOW_RES(productGroup.ErpId), async cacheEntry =>
      {
        cacheEntry.SetAbsoluteExpiration(TimeSpan.FromHours(8));
        var result = await mediator.Send(new RetrieveProductGroupByIdWithLowQualityPhotoQuery(productGroup.ErpId));
        if (result.IsSuccess)
        {
          return result.Data;
        }

        return null;
      });

      // The photo is reloaded when it is missing or its stamp differs from the list. For example,
      // if stamp A is cached and the list now says B, the entry is replaced. A photo just loaded
      // above is queried a second time if it still fails or mismatches.
      if ((lowResolution is null || lowResolution.PhotoStamp != productGroup.PhotoStamp))
      {
        // Removal is required first, because GetOrCreateAsync would otherwise return the existing
        // entry without running the factory.
        memoryCache.Remove(PRODUCT_GROUP_LOW_RES(productGroup.ErpId));
        lowResolution = await memoryCache.GetOrCreateAsync(PRODUCT_GROUP_LOW_RES(productGroup.ErpId), async cacheEntry =>
        {
          cacheEntry.SetAbsoluteExpiration(TimeSpan.FromHours(8));
          var result = await mediator.Send(new RetrieveProductGroupByIdWithLowQualityPhotoQuery(productGroup.ErpId));
          if (result.IsSuccess)
          {
            return result.Data;
          }

          return null;
        });
      }

      // A group whose photo could not be loaded is left out of the result entirely, not returned
      // without a photo.
      if (lowResolution is not null)
      {
        // The list item has no photo, so AfterMap copies it from the cached entry after the
        // configured mapping fills the other fields.
        groupList.Add(mapper.Map<ProductGroup>(productGroup, o =>
        {
          o.AfterMap((s, d) =>
          {
            d.Photo = lowResolution.Photo;
          });
        }));
      }
    }

    return groupList;
  }
  /// <summary>
  /// Same steps as the low-resolution method, using the medium key prefix and the medium-quality
  /// photo query.
  /// </summary>
  private async Task<List<ProductGroup>> GetProductsGroupWithMediumPhotoResolution(IReadOnlyList<RetrieveAllProductGroupsWithoutPhotoQueryResponse.ProductGroup> productGroups)
  {
    List<ProductGroup> groupList = new List<ProductGroup>();

    foreach (var productGroup in productGroups)
    {
      var lowResolution = await memoryCache.GetOrCreateAsync(PRODUCT_GROUP_MEDIUM_RES(productGroup.ErpId), async cacheEntry =>
      {
        cacheEntry.SetAbsoluteExpiration(TimeSpan.FromHours(8));
        var result = await mediator.Send(new RetrieveProductGroupByIdWithMediumQualityPhotoQuery(productGroup.ErpId));
        if (result.IsSuccess)
        {
          return result.Data;
        }

        return null;
      });

      // The reload rule is identical: a null or a stamp that differs from the list forces removal
      // and a fresh query.
      if ((lowResolution is null || lowResolution.PhotoStamp != productGroup.PhotoStamp))
      {
        memoryCache.Remove(PRODUCT_GROUP_MEDIUM_RES(productGroup.ErpId));
        lowResolution = await memoryCache.GetOrCreateAsync(PRODUCT_GROUP_MEDIUM_RES(productGroup.ErpId), async cacheEntry =>
        {
          cacheEntry.SetAbsoluteExpiration(TimeSpan.FromHours(8));
          var result = await mediator.Send(new RetrieveProductGroupByIdWithMediumQualityPhotoQuery(productGroup.ErpId));
          if (result.IsSuccess)
          {
            return result.Data;
          }

          return null;
        });
      }

      if (lowResolution is not null)
      {
        groupList.Add(mapper.Map<ProductGroup>(productGroup, o =>
        {
          o.AfterMap((s, d) =>
          {
            d.Photo = lowResolution.Photo;
          });
        }));
      }
    }

    return groupList;
  }


  public async Task<IReadOnlyList<UnitOfMeasure>> GetUnitsOfMeasure()
  {
    // Same read-through pattern and expiry as GetVatRates, applied to units of measure.
    return await memoryCache.GetOrCreateAsync(UNITS_OF_MEASURE, async cacheEntry =>
    {
      cacheEntry.SetSlidingExpiration(TimeSpan.FromMinutes(10));
      cacheEntry.SetAbsoluteExpiration(TimeSpan.FromHours(1));
      var uoms = new List<UnitOfMeasure>();
      var result = await RetrieveUnitsOfMeasure();

      foreach (var item in result)
      {
        uoms.Add(mapper.Map<UnitOfMeasure>(item));
      }
      return uoms;
    });
  }

  public async Task<IReadOnlyList<AppUserPermission>> GetCurrentUserPermissions()
  {
    // No expiry is set here, so a non-empty permission list stays until memory pressure or
    // ClearCache removes it.
    var customPermissions = await memoryCache.GetOrCreateAsync(CURRENT_USER_PERMISSIONS, async cacheEntry =>
    {
      var permissions = new List<AppUserPermission>();
      var result = await RetrieveCurrentUserPermissions();

      foreach (var item in result)
      {
        permissions.Add(mapper.Map<AppUserPermission>(item));
      }

      return permissions;
    });

    // An empty list, including one from a failed query, is evicted so the next call queries again.
    // A user with no permissions therefore triggers a query on every call.
    if (customPermissions.Count == 0)
    {
      memoryCache.Remove(CURRENT_USER_PERMISSIONS);
    }

    return customPermissions;
  }

  public async Task<WorkstationSettings> GetWorkstationSettings()
  {
    // The factory sets this flag only when it runs. On a cache hit it stays true, so an entry that
    // is already cached is never evicted here.
    var loaded = true;
    var workstationSettings = await memoryCache.GetOrCreateAsync(CURRENT_WORKSTATION_SETTINGS, async cacheEntry =>
    {
      var newSetting = new WorkstationSettings();
      var settings = await RetrieveCurrentWorkstationSettings();
      // A null result means the settings query failed. The factory still returns an empty settings
      // object, with every property left at its default.
      loaded = settings is not null;
      if (settings is not null)
      {
        newSetting.WarehouseId = settings.WarehouseId;
        newSetting.SalePriceTypeId = settings.SalePriceTypeId;
        newSetting.ReceiptDocumentTypeId = settings.ReceiptDocumentTypeId;
        newSetting.ReceiptDocumentSerieId = settings.ReceiptDocumentSerieId;
        newSetting.ReceiptDepartmentId = settings.ReceiptDepartmentId;
        newSetting.ReceiptPaymentRegistryId = settings.ReceiptPaymentRegistryId;
        newSetting.ReceiptPaymentFormId = settings.ReceiptPaymentFormId;
        newSetting.ReceiptKindId = settings.ReceiptKindId;
        newSetting.ReceiptCatalogId = settings.ReceiptCatalogId;
        newSetting.ReceiptMarkerId = settings.ReceiptMarkerId;
        newSetting.InvoiceDocumentTypeId = settings.InvoiceDocumentTypeId;
        newSetting.InvoiceDocumentSerieId = settings.InvoiceDocumentSerieId;
        newSetting.InvoiceDepartmentId = settings.InvoiceDepartmentId;
        newSetting.InvoicePaymentRegistryId = settings.InvoicePaymentRegistryId;
        newSetting.InvoicePaymentFormId = settings.InvoicePaymentFormId;
        newSetting.InvoiceKindId = settings.InvoiceKindId;
        newSetting.InvoiceCatalogId = settings.InvoiceCatalogId;
        newSetting.InvoiceMarkerId = settings.InvoiceMarkerId;
        newSetting.PaymentCashDocumentTypeId = settings.PaymentCashDocumentTypeId;
        newSetting.PaymentCashDocumentSerieId = settings.PaymentCashDocumentSerieId;
        newSetting.WithdrawalCashDocumentTypeId = settings.WithdrawalCashDocumentTypeId;
        newSetting.WithdrawalCashDocumentSerieId = settings.WithdrawalCashDocumentSerieId;
        newSetting.CashRegistryId = settings.CashRegistryId;
        newSetting.CashPaymentFormId = settings.CashPaymentFormId;
        newSetting.PaymentCardDocumentTypeId = settings.PaymentCardDocumentTypeId;
        newSetting.PaymentCardDocumentSerieId = settings.PaymentCardDocumentSerieId;
        newSetting.WithdrawalCardDocumentTypeId = settings.WithdrawalCardDocumentTypeId;
        newSetting.WithdrawalCardDocumentSerieId = settings.WithdrawalCardDocumentSerieId;
        newSetting.CardRegistryId = settings.CardRegistryId;
        newSetting.CardPaymentFormId = settings.CardPaymentFormId;
        newSetting.GiftCardRegistryId = settings.GiftCardRegistryId;
        newSetting.GiftCardPaymentFormId = settings.GiftCardPaymentFormId;
        newSetting.GiftCardPaymentDocumentTypeId = settings.GiftCardPaymentDocumentTypeId;
        newSetting.GiftCardPaymentDocumentSerieId = settings.GiftCardPaymentDocumentSerieId;
        newSetting.GiftCardWarehouseDocumentTypeId = settings.GiftCardWarehouseDocumentTypeId;
        newSetting.GiftCardWarehouseDocumentSerieId = settings.GiftCardWarehouseDocumentSerieId;
        newSetting.GiftCardWarehouseDocumentDepartmentId = settings.GiftCardWarehouseDocumentDepartmentId;
        // The null-conditional keeps AdditionalPaymentSettings null when the source has none.
        // Otherwise, each item is copied into the cache's own AdditionalPayment type.
        newSetting.AdditionalPaymentSettings = settings.AdditionalPaymentSettings?.ConvertAll(x => {
          return new WorkstationSettings.AdditionalPayment()
          {
            AdditionalPaymentMethodId = x.AdditionalPaymentMethodId,
            PaymentDocumentTypeId = x.PaymentDocumentTypeId,
            PaymentDocumentSerieId = x.PaymentDocumentSerieId,
            WithdrawalDocumentTypeId = x.WithdrawalDocumentTypeId,
            WithdrawalDocumentSerieId = x.WithdrawalDocumentSerieId,
            RegistryId = x.RegistryId,
            PaymentFormId = x.PaymentFormId,
          };
        });
      }

      return newSetting;
    });

    // The empty settings object from a failed load is evicted so the next call retries, but it is
    // still returned to this caller.
    if (!loaded)
    {
      memoryCache.Remove(CURRENT_WORKSTATION_SETTINGS);
    }

    return workstationSettings;
  }

  /// <summary>
  /// Бърка изцяло кеша
  /// </summary>
  public void ClearCache()
  {
    // Clear is available only on the concrete MemoryCache. Any other IMemoryCache implementation
    // is left as it is, without an error.
    if (memoryCache is MemoryCache cache)
      cache.Clear();
  }


  /// <summary>
  /// Each Retrieve helper sends one query and turns a failed result into an empty list, so the
  /// callers never see the failure.
  /// </summary>
  private async Task<IReadOnlyList<RetrieveAllVatRatesQueryReponse.VatRate>> RetrieveVatRates()
  {
    var result = await mediator.Send(new RetrieveAllVatRatesQuery());

    if (result.IsSuccess)
    {
      return result.Data.VatRates;
    }

    return new List<RetrieveAllVatRatesQueryReponse.VatRate>();
  }
  /// <summary>
  /// Empty list on failure, the same as RetrieveVatRates.
  /// </summary>
  private async Task<IReadOnlyList<RetrieveAllProductKindsQueryResponse.Kind>> RetrieveProductKinds()
  {
    var result = await mediator.Send(new RetrieveAllProductKindsQuery());

    if (result.IsSuccess)
    {
      return result.Data.Kinds;
    }

    return new List<RetrieveAllProductKindsQueryResponse.Kind>();
  }

  /// <summary>
  /// Empty list on failure. GetUnitsOfMeasure caches that empty list like real data.
  /// </summary>
  private async Task<IReadOnlyList<RetrieveUnitsOfMeasurementQueryResponse.UnitOfMeasure>> RetrieveUnitsOfMeasure()
  {
    var result = await mediator.Send(new RetrieveUnitsOfMeasurementQuery());

    if (result.IsSuccess)
    {
      return result.Data.UnitOfMeasures;
    }

    return new List<RetrieveUnitsOfMeasurementQueryResponse.UnitOfMeasure>();
  }

  /// <summary>
  /// Empty list on failure. GetCurrentUserPermissions evicts that empty list instead of keeping it.
  /// </summary>
  private async Task<IReadOnlyList<RetrieveUserPermissionQueryResponse.AppUserPermission>> RetrieveCurrentUserPermissions()
  {
    var result = await mediator.Send(new RetrieveCurrentUserPermissionQuery());

    if (result.IsSuccess)
    {
      return result.Data.Permissions;
    }

    return new List<RetrieveUserPermissionQueryResponse.AppUserPermission>();
  }

  /// <summary>
  /// Unlike the list helpers, this one returns null on failure, which GetWorkstationSettings reads
  /// as "not loaded".
  /// </summary>
  private async Task<RetrieveCurrentWorkStationSettingsQueryResponse?> RetrieveCurrentWorkstationSettings()
  {
    var result = await mediator.Send(new RetrieveCurrentWorkStationSettingsQuery());

    if (result.IsSuccess)
    {
      return result.Data;
    }

    return null;
  }
}
