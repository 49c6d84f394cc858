/*
 * Builds the WarehouseDocumentCharacteristics for gift card and standalone warehouse documents
 * from the current workstation's cached settings. Both methods resolve the workstation and its
 * settings, then pick the configured document type from the warehouse-document types and the
 * configured series from that type's series. They then validate the ids the settings supply and
 * throw a specific exception at the first missing piece.
 */
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Sales.Exceptions;
using Lorvomex.Detal.Server.Domain.Sales.Ports;
using Lorvomex.Detal.Server.Domain.Warehouse.Business.Values;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Infrastructure.Exceptions;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Infrastructure.Adapters;

public class WarehouseDocumentCharacteristicsFactory(ICommonCache commonCache, IWorkstationCache workstationCache, ICurrentWorkstationService currentWorkstationService) : IWarehouseDocumentCharacteristicsFactory
{
    private readonly ICommonCache commonCache = commonCache;
    private readonly IWorkstationCache workstationCache = workstationCache;
    private readonly ICurrentWorkstationService currentWorkstationService = currentWorkstationService;

    /// <summary>
    /// Type, series, department and warehouse come from settings, but the remaining three
    /// constructor arguments are the literals 3500, 2500 and 0.
    /// </summary>
    public async Task<WarehouseDocumentCharacteristics> CreateForGiftCard()
    {
        // A null workstation and null settings raise different exceptions, so callers can tell an
        // unrecognised workstation from one without settings.
        var workStationSettings = await workstationCache.GetSettings((currentWorkstationService.Workstation() ?? throw new WorkStationNotRecognizableException()).Id) ?? throw new WorkStationSettingsNotFoundException();
        // A null type list from the cache and a list without the configured id both end in
        // RelatedDocumentTypeNotFoundException; the series lookup below needs the found type's Id.
        var documentType = (await commonCache.GetDocumentTypes(LorvomexEnums.DocumentCharacter.WarehouseDocument))?.FirstOrDefault(x => x.Id == workStationSettings.GiftCardWarehouseDocumentTypeId) ?? throw new RelatedDocumentTypeNotFoundException();
        
        var documentSerie =  (await commonCache.GetDocumentSeries(documentType.Id))?.FirstOrDefault(x => x.Id == workStationSettings.GiftCardWarehouseDocumentSerieId) ?? throw new RelatedDocumentSerieNotFoundException();

        // The is null or <= 0 pattern rejects both unset and non-positive ids, e.g. WarehouseId 0
        // throws while 7 passes.
        if (workStationSettings.WarehouseId is null or <= 0)
        {
            throw new WarehouseNotFoundException();
        }

        if (workStationSettings.GiftCardWarehouseDocumentDepartmentId is null or <= 0)
        {
            throw new DepartmentNotFoundException();
        }
                
        var characteristics = new WarehouseDocumentCharacteristics(documentType, documentSerie, workStationSettings.GiftCardWarehouseDocumentDepartmentId,
            workStationSettings.WarehouseId, 3500, 2500, 0);
        
        
        return characteristics;
    }

    /// <summary>
    /// Every constructor argument comes from settings here; only the marker id may be absent, and
    /// then it falls back to 0.
    /// </summary>
    public async Task<WarehouseDocumentCharacteristics> CreateForStandaloneWarehouseDocument()
    {
        var settings = await workstationCache.GetSettings((currentWorkstationService.Workstation() ?? throw new WorkStationNotRecognizableException()).Id)
            ?? throw new WorkStationSettingsNotFoundException();
        var documentType = (await commonCache.GetDocumentTypes(LorvomexEnums.DocumentCharacter.WarehouseDocument))?.FirstOrDefault(x => x.Id == settings.StandaloneWarehouseDocumentTypeId)
            ?? throw new RelatedDocumentTypeNotFoundException();

        var documentSerie = (await commonCache.GetDocumentSeries(documentType.Id))?.FirstOrDefault(x => x.Id == settings.StandaloneWarehouseDocumentSerieId)
            ?? throw new RelatedDocumentSerieNotFoundException();

        if (settings.WarehouseId == null || settings.WarehouseId <= 0)
        {
            throw new WarehouseNotFoundException();
        }

        if (settings.StandaloneWarehouseDocumentDepartmentId == null || settings.StandaloneWarehouseDocumentDepartmentId <= 0)
        {
            throw new DepartmentNotFoundException();
        }

        // Missing or non-positive kind or catalog ids are reported as
        // WorkStationSettingsNotFoundException rather than a dedicated exception.
        if (settings.StandaloneWarehouseDocumentKindId == null || settings.StandaloneWarehouseDocumentKindId <= 0
            || settings.StandaloneWarehouseDocumentCatalogId == null || settings.StandaloneWarehouseDocumentCatalogId <= 0)
        {
            throw new WorkStationSettingsNotFoundException();
        }

        return new WarehouseDocumentCharacteristics(
            documentType,
            documentSerie,
            settings.StandaloneWarehouseDocumentDepartmentId,
            settings.WarehouseId,
            settings.StandaloneWarehouseDocumentKindId,
            settings.StandaloneWarehouseDocumentCatalogId,
            settings.StandaloneWarehouseDocumentMarkerId ?? 0);
    }


}
