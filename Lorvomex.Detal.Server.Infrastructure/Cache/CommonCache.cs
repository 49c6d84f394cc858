/*
 * Keeps application settings, VAT rates, document types and document series in the in-memory
 * cache, loading each one on a miss. A miss sends the matching MediatR query and maps each
 * returned item through AutoMapper into the shared cache entity types. Each entry expires after
 * ten minutes without reads, and after one hour at the latest. A failed query throws the matching
 * refresh-failed exception out of the factory, so no value is stored and the next call queries
 * again. RefreshSettings removes the settings entry and reloads it at once.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Caching.Memory;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Infrastructure.Exceptions;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Setting = Lorvomex.Detal.Server.Shared.CacheEntities.Setting;

namespace Lorvomex.Detal.Server.Infrastructure.Cache
{
    /// <summary>
    /// Declared through ICommonCache; concurrent misses on the same key can each run the factory,
    /// because GetOrCreateAsync does not lock.
    /// </summary>
    public class CommonCache(IMemoryCache memoryCache, IMediator mediator,IMapper mapper) : ICommonCache
    {
        private readonly IMemoryCache memoryCache = memoryCache;
        private readonly IMediator mediator = mediator;
        private readonly IMapper mapper = mapper;

        public async Task<SettingCollection> GetSettings()
        {
            // The fixed key "settings" holds a single SettingCollection built from both lists of
            // one query result.
            return await memoryCache.GetOrCreateAsync(
                "settings",
                async cacheEntry =>
                {
                    // Both limits apply: reads every five minutes keep the entry alive, but it is
                    // still evicted one hour after creation.
                    cacheEntry.SetSlidingExpiration(TimeSpan.FromMinutes(10));
                    cacheEntry.SetAbsoluteExpiration(TimeSpan.FromHours(1));

                    List<Setting> settings = [];
                    List<AdditionalPaymentMethod> additionalPaymentMethods = [];

                    // One query returns both settings and additional payment methods, so they are
                    // always cached together.
                    var result = await mediator.Send(new RetrieveAllSettingsQuery());
                    if (!result.IsSuccess)
                    {
                        throw new SettingsCacheRefreshFailedException();
                    }
                    var results = result.Data.Settings;
                    if (!result.IsSuccess)
                    {
                        throw new SettingsCacheRefreshFailedException();
                    }
                    var additionalPaymentMethodResults = result.Data.AdditionalPaymentMethods;

                    foreach (var item in results)
                    {
                        settings.Add(mapper.Map<Setting>(item));
                    }

                    foreach (var item in additionalPaymentMethodResults)
                    {
                        additionalPaymentMethods.Add(mapper.Map<AdditionalPaymentMethod>(item));
                    }

                    // Both lists are built fully before this return, so a mapping failure part-way
                    // leaves no partial collection in the cache.
                    return new SettingCollection(settings, additionalPaymentMethods);
                });
        }

        /// <summary>
        /// Removing the key first forces GetSettings to run its factory; if that reload throws, the
        /// cache stays empty until the next successful read.
        /// </summary>
        public async Task RefreshSettings()
        {
            this.memoryCache.Remove("settings");

            await GetSettings();
        }

        public async Task<IReadOnlyList<VatRate>> GetVatRates()
        {
            // The fixed key "vat_rates" holds every rate the query returns, without filtering.
            return await memoryCache.GetOrCreateAsync(
                "vat_rates",
                async cacheEntry =>
                {
                    cacheEntry.SetSlidingExpiration(TimeSpan.FromMinutes(10));
                    cacheEntry.SetAbsoluteExpiration(TimeSpan.FromHours(1));

                    List<VatRate> vatRates = [];

                    var result = await mediator.Send(new RetrieveAllVatRatesQuery());
                    if(!result.IsSuccess)
                    {
                        throw new VatRatesCacheRefreshFailedException();
                    }
                    foreach (var item in result.Data.VatRates)
                    {
                        vatRates.Add(mapper.Map<VatRate>(item));
                    }

                    return vatRates;
                });
        }

        /// <summary>
        /// The key is derived from the character's integer value, so each document character has
        /// its own entry and its own expiry.
        /// </summary>
        public async Task<IReadOnlyList<DocumentType>> GetDocumentTypes(LorvomexEnums.DocumentCharacter character)
        {
            return await memoryCache.GetOrCreateAsync(
                Shared.WellKnown.Cache.DOCUMENT_TYPES((int)character),
                async cacheEntry =>
                {
                    cacheEntry.SetSlidingExpiration(TimeSpan.FromMinutes(10));
                    cacheEntry.SetAbsoluteExpiration(TimeSpan.FromHours(1));

                    List<DocumentType> settings = [];

                    var result = await mediator.Send(new RetrieveDocumentTypesByCharacterQuery(character));
                    if (!result.IsSuccess)
                    {
                        throw new DocumentTypesCacheRefreshFailedException();
                    }
                    foreach (var item in result.Data.DocumentTypes)
                    {
                        settings.Add(mapper.Map<DocumentType>(item));
                    }

                    return settings;
                });
        }

        /// <summary>
        /// Each document type number gets its own cache key, so series for one type are loaded and
        /// expire apart from the others.
        /// </summary>
        public async Task<IReadOnlyList<DocumentSerie>> GetDocumentSeries(int documentType)
        {
            return await memoryCache.GetOrCreateAsync(
                Shared.WellKnown.Cache.DOCUMENT_SERIES(documentType),
                async cacheEntry =>
                {
                    cacheEntry.SetSlidingExpiration(TimeSpan.FromMinutes(10));
                    cacheEntry.SetAbsoluteExpiration(TimeSpan.FromHours(1));

                    List<DocumentSerie> settings = [];

                    var result = await mediator.Send(new RetrieveDocumentSeriesByDocumentTypeQuery(documentType));
                    if (!result.IsSuccess)
                    {
                        throw new DocumentSeriesCacheRefreshFailedException();
                    }
                    foreach (var item in result.Data.DocumentSeries)
                    {
                        settings.Add(mapper.Map<DocumentSerie>(item));
                    }

                    return settings;
                });
        }

    }
}
