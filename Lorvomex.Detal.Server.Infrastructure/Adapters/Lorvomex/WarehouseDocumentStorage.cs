/*
 * Creates warehouse documents either for an existing sale document or standalone from an
 * OriginDocument. Both paths first write a document into a buffer through the repository, then
 * either issue it or store reservations on it. For sale documents, the current workstation's
 * cached settings supply the warehouse and decide whether issuing is enabled. The metadata factory
 * builds the document objects that UpdateWarehouseDocumentXml persists. Failures after the buffer
 * write in the sale path are logged and swallowed, while the standalone path throws
 * CannotCreateWarehouseDocumentException.
 */
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Warehouse.Business;
using Lorvomex.Detal.Server.Domain.Warehouse.Business.Values;
using Lorvomex.Detal.Server.Domain.Warehouse.Exceptions;
using Lorvomex.Detal.Server.Domain.Warehouse.Factories;
using Lorvomex.Detal.Server.Domain.Warehouse.Metadata;
using Lorvomex.Detal.Server.Domain.Warehouse.Ports;
using Lorvomex.Detal.Server.Domain.Warehouse.Repository;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Domain.Sales.Exceptions;
using Lorvomex.Detal.Server.Domain.Warehouse.Data;
using Lorvomex.Detal.Server.Infrastructure.Exceptions;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Adapters.Lorvomex;

public class WarehouseDocumentStorage : IWarehouseDocumentStorage
{
    private readonly ILogger<WarehouseDocumentStorage> logger;
    private readonly IWarehouseDocumentRepository warehouseDocumentRepository;
    private readonly IWorkstationCache workstationCache;
    private readonly ICurrentWorkstationService currentWorkstationService;
    private readonly IMetadataWarehouseDocumentFactory metadataWarehouseDocumentFactory;
    private readonly IDapperRepository dapperRepository;

    public WarehouseDocumentStorage(
        ILogger<WarehouseDocumentStorage> logger,
        IWarehouseDocumentRepository warehouseDocumentRepository,
        IWorkstationCache workstationCache,
        ICurrentWorkstationService currentWorkstationService,
        IMetadataWarehouseDocumentFactory metadataWarehouseDocumentFactory,
        IDapperRepository dapperRepository
    )
    {
        this.logger = logger;
        this.warehouseDocumentRepository = warehouseDocumentRepository;
        this.workstationCache = workstationCache;
        this.currentWorkstationService = currentWorkstationService;
        this.metadataWarehouseDocumentFactory = metadataWarehouseDocumentFactory;
        this.dapperRepository = dapperRepository;
    }


    /// <summary>
    /// Returns quietly when the repository reports that no document should be generated for idDK.
    /// Otherwise it needs a recognised workstation with settings and a positive WarehouseId, and
    /// throws before anything is written if one is missing.
    /// </summary>
    public async Task GenerateWzForSaleDocument(int idDK, int userId)
    {
        if (!await warehouseDocumentRepository.CheckIfGenerateWarehouseDocumentForSaleDocument(idDK))
        {
            logger.LogInformation("Pominięto wystawienie wydania dla dokumentu sprzedaży o id {idDK}", idDK);
            return;
        }
        // A null current workstation throws WorkStationNotRecognizableException before the cache
        // is queried.
        var workstation = await workstationCache.GetSettings((currentWorkstationService.Workstation()?? throw new WorkStationNotRecognizableException()).Id);
        if (workstation == null)
        {
            throw new Domain.Sales.Exceptions.WorkStationSettingsNotFoundException();
        }

        // Null, zero and negative WarehouseId values are all rejected here, so the later .Value
        // reads cannot fail.
        if (workstation.WarehouseId is null or <= 0)
        {
            throw new Domain.Sales.Exceptions.WarehouseNotFoundException();
        }

        await warehouseDocumentRepository.AddRelatedWarehouseDocumentForSaleDocument(idDK, userId, workstation.WarehouseId.Value);
        logger.LogInformation("Poprawnie zapisano do bufora wydanie do dokumentu sprzedaży o id {idDK}", idDK);

        // Every step after the buffer write is caught and only logged. The buffered document
        // therefore stays even if the quantity check, reservations or issuing fail, and callers
        // see no exception.
        try
        {
            var isUpdateQuantity = false;
            var stocksForSale = await warehouseDocumentRepository.RetrieveStocksForSaleDocument(idDK, workstation.WarehouseId.Value);
            // Keeps only the first StockForSale seen per product; later rows for the same product
            // are ignored. Example: two rows for product 7 with stock 5 give {7: 5}.
            var availableStocksByProductId = stocksForSale.GroupBy(x => x.ProductId)
                .ToDictionary(g => g.Key, g => g.First().StockForSale);
            foreach (var stockForSale in stocksForSale)
            {
                // Each row is compared separately against its own stock. A row of 3 against stock
                // 2 flags the document, but two rows of 2 for a product with stock 3 are not
                // flagged here.
                if (stockForSale.Quantity > stockForSale.StockForSale)
                {
                    isUpdateQuantity = true;
                    logger.LogInformation($"Ilość towaru [{stockForSale.ProductName}] dla dokumentu sprzedaży o id {idDK} wynosi {stockForSale.Quantity:n4} i przekracza stan do sprzedaży {stockForSale.StockForSale:n4}");
                }
            }

            // When any row exceeds its stock, the document is never issued. Instead, the buffer
            // values are repaired and reservations are set from the available stock.
            if (isUpdateQuantity)
            {
                await warehouseDocumentRepository.RepairWarehouseDocumentBufferValues(idDK);
                logger.LogInformation("Poprawiono ilości dokumentu do dokumentu sprzedaży o id {idDK}", idDK);


                await SetReservation(idDK, userId, availableStocksByProductId);

                logger.LogInformation("Poprawnie wyznaczono rezerwacje dla dokumentu sprzedaży o id {idDK}", idDK);
                await warehouseDocumentRepository.UpdateWarehouseDocumentOwnFieldByIdDk(idDK);
            }
            else
            {
                // With every row covered, the workstation flag decides between issuing now and
                // only reserving, which leaves the issue to be done manually.
                if (workstation.IssueWarehouseDocumentEnable)
                {
                    await warehouseDocumentRepository.IssueFromSaleDocumentAsync(idDK);
                    logger.LogInformation("Poprawnie wystawiono wydanie do dokumentu sprzedaży o id {idDK}", idDK);
                }
                else
                {
                    await SetReservation(idDK, userId, availableStocksByProductId);

                    logger.LogInformation(
                        "Na stanowisku {MachineName}, zostało wyłączone wystawianie dokumentów magazynowych. Dokument wydania do dokumentu sprzedaży o id {idDK} należy wystawić ręcznie w Lorvomex ERP Handel ",
                        currentWorkstationService.Workstation().MachineName, idDK);
                }

                await warehouseDocumentRepository.UpdateWarehouseDocumentOwnFieldByIdDk(idDK);
            }

            availableStocksByProductId = null;
        }
        catch (Exception e)
        {
            logger.LogError(e, $"Wystąpił błąd podczas wystawiania wydania do dokumentu sprzedaży o id {idDK}");
        }
    }

    /// <summary>
    /// Writes in two steps. First an empty document from New() is persisted to obtain its number;
    /// then Publish() fills in that number and the document is persisted again. A null result from
    /// either write throws with a distinct error code, so callers can tell which step failed.
    /// </summary>
    public async Task<FilledOriginDocument> GenerateWzToBuffer(OriginDocument originDocument)
    {
        var metadata = metadataWarehouseDocumentFactory.New(originDocument);
        var inserted = await warehouseDocumentRepository.UpdateWarehouseDocumentXml(metadata);
        if (inserted == null)
            throw new Domain.Warehouse.Exceptions.CannotCreateWarehouseDocumentException("Could not create empty warehouseDocument", ErrorCode.WAREHOUSE_DOCUMENT_NEW_EMPTY_FAILED);

        // The number created from the first write's result is the one the second write and the
        // returned document refer to.
        var filledOriginDocument = new FilledOriginDocument(originDocument, DocumentNumber.CreateFromXml(inserted));
        logger.LogInformation("Poprawnie utworzono pusty nowy dokument magazynowy o id {idMg}", filledOriginDocument.Number.Id);

        var toInsert = metadataWarehouseDocumentFactory.Publish(filledOriginDocument);
        var insertedCompleted = await warehouseDocumentRepository.UpdateWarehouseDocumentXml(toInsert);

        if (insertedCompleted == null)
        {
            throw new Domain.Warehouse.Exceptions.CannotCreateWarehouseDocumentException("Could not add warehouse document to buffer", ErrorCode.WAREHOUSE_DOCUMENT_ADD_BUFFER_FAILED);
        }
        logger.LogInformation("Poprawnie zapisano do bufora dokument magazynowy o id {idMg}", filledOriginDocument.Number.Id);

        return filledOriginDocument;
    }

    /// <summary>
    /// Sums RecordQuantity per product. It throws on the first product whose total exceeds its
    /// stock for sale or whose stock lookup returns null. Example: lines of 2 and 3 for one product
    /// against stock 4 total 5, which is more than 4, so it throws.
    /// </summary>
    public async Task VerifyStockForSale(OriginDocument originDocument)
    {
        foreach (var product in originDocument.Positions.GroupBy(x => x.ProductId))
        {
            // Precondition: WarehouseDocumentCharacteristics and its Warehouse must be non-null.
            var productStock = await warehouseDocumentRepository.RetrieveStockForSale(product.Key, originDocument.WarehouseDocumentCharacteristics!.Warehouse!.Value);
            if (productStock != null)
                if (product.Sum(x => x.RecordQuantity) <= productStock.StockForSale)
                    continue;

            // The error names the first non-blank ProductCode in the group and falls back to the
            // product id.
            var productName = product.Select(x => x.ProductCode).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ??
                              product.Key.ToString();
            throw new Domain.Warehouse.Exceptions.CannotCreateWarehouseDocumentException($"Niewystarczający stan towaru {productName}.", ErrorCode.WAREHOUSE_DOCUMENT_INSUFFICIENT_STOCK);
        }
    }

    /// <summary>
    /// Stock is checked before anything is buffered; then the buffered document is issued and
    /// re-read. The result carries the number assigned at issue rather than the buffer number.
    /// </summary>
    public async Task<FilledOriginDocument> IssueStandalone(OriginDocument originDocument)
    {
        await VerifyStockForSale(originDocument);

        var buffered = await GenerateWzToBuffer(originDocument);

        await warehouseDocumentRepository.IssueAsync(buffered.Number.Id);

        var issuedDocument = await warehouseDocumentRepository.RetrieveWarehouseDocumentByIdMgAsync(buffered.Number.Id, originDocument.UserId);
        // A document that is not marked as issued, or that lacks a number after IssueAsync, counts
        // as a failed issue.
        if (!issuedDocument.IsIssued || string.IsNullOrWhiteSpace(issuedDocument.DocumentNumber))
        {
            throw new Domain.Warehouse.Exceptions.CannotCreateWarehouseDocumentException("Nie udało się wystawić WZ.", ErrorCode.WAREHOUSE_DOCUMENT_ISSUE_FAILED);
        }

        return new FilledOriginDocument(originDocument, new DocumentNumber(issuedDocument.Id, issuedDocument.DocumentNumber, issuedDocument.NumberInSerie, issuedDocument.Period));
    }

    /// <summary>
    /// Reloads the buffered document for idDk, lets the factory apply reservations bounded by the
    /// per-product available stock, and writes the document back.
    /// </summary>
    private async Task SetReservation(int idDk, int userId, Dictionary<int, decimal> availableStocksByProductId)
    {
        var document = await warehouseDocumentRepository.RetrieveWarehouseDocumentByIdDkAsync(idDk, userId);
        metadataWarehouseDocumentFactory.SetReservation(document, availableStocksByProductId);
        await warehouseDocumentRepository.UpdateWarehouseDocumentXml(document);
    }
}
