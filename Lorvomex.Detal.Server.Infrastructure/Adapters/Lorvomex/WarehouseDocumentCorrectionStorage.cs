/*
 * Builds and issues a correction document for the WZ warehouse document linked to a sale document,
 * from per-sale-position return quantities. GenerateWzCorrectionForSaleDocument loads and checks
 * the WZ, then turns the request into a plan. The plan maps each sale position to its WZ position
 * and spreads the returned quantity over that position's deliveries. It then resolves the
 * correction type and series from the common cache, blocks the affected products, takes a first
 * document number and inserts the correction header. ProcessCorrectionPositions writes a
 * compensation and a corrected position per plan entry, with operations, relations and transaction
 * updates, and carries two running value totals across entries. FinalizeCorrectionDocument then
 * uses those totals to update the sale side, renumber and update the header, run the workflow,
 * flag the WZ, issue the correction and adjust costs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Sales.Exceptions;
using Lorvomex.Detal.Server.Domain.Warehouse.Factories;
using Lorvomex.Detal.Server.Domain.Warehouse.Ports;
using Lorvomex.Detal.Server.Domain.Warehouse.Repository;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Infrastructure.Adapters.Lorvomex;

/// <summary>
/// Every write is awaited one at a time in a fixed order, and later steps take ids returned by
/// earlier ones. Examples are the header id and the inserted position and operation ids.
/// </summary>
public class WarehouseDocumentCorrectionStorage : IWarehouseDocumentCorrectionStorage
{
    /// <summary>
    /// Every read and write against the database goes through this repository; the class itself
    /// never touches storage directly.
    /// </summary>
    private readonly IWarehouseDocumentCorrectionRepository warehouseDocumentCorrectionRepository;
    /// <summary>
    /// Builds every request object passed to the repository; this class only decides which values
    /// and flags go into each request.
    /// </summary>
    private readonly ICorrectionRequestFactory correctionRequestFactory;
    private readonly ICurrentWorkstationService currentWorkstationService;
    private readonly IWorkstationCache workstationCache;
    private readonly ICommonCache commonCache;

    public WarehouseDocumentCorrectionStorage(
        IWarehouseDocumentCorrectionRepository warehouseDocumentCorrectionRepository,
        ICorrectionRequestFactory correctionRequestFactory,
        ICommonCache commonCache,
        ICurrentWorkstationService currentWorkstationService,
        IWorkstationCache workstationCache)
    {
        this.warehouseDocumentCorrectionRepository = warehouseDocumentCorrectionRepository;
        this.correctionRequestFactory = correctionRequestFactory;
        this.commonCache = commonCache;
        this.currentWorkstationService = currentWorkstationService;
        this.workstationCache = workstationCache;
    }

    /// <summary>
    /// Returns the WZ document id as WzIdDk and the new correction header id as WzIdDm. Positions
    /// must name sale document positions; quantities for the same sale position are summed before
    /// use.
    /// </summary>
    public async Task<(int WzIdDk, int WzIdDm)> GenerateWzCorrectionForSaleDocument(
        int saleDocumentId,
        int userId,
        string userName,
        IReadOnlyList<WarehouseDocumentCorrectionPosition> positions)
    {
        // The lookup is keyed by the sale document id, so the WZ found here is the one tied to
        // that sale document.
        var warehouseDocument =
            await this.warehouseDocumentCorrectionRepository.RetrieveWarehouseDocumentByIdDkAsync(saleDocumentId);

        VerifyWarehouseDocument(warehouseDocument, saleDocumentId);

        var correctionPlan = BuildPlan(warehouseDocument, positions);
        // True only when the plan covers as many positions as the WZ has and every one is returned
        // in full. For example, a WZ with three positions where two are returned completely gives
        // false. The plan can only hold positions that have a sale position id, so a WZ with an
        // unlinked position can never count as fully returned.
        var isFullyReturned = correctionPlan.Count == warehouseDocument.Positions.Count()
                              && correctionPlan.All(x => x.CorrectedQuantity == 0m);
        // The local date without time is used both for numbering and as the settlement date of
        // every position, operation and relation below.
        var operationDate = DateTime.Now.Date;

        var (sourceDocumentType, correctionDocumentType, correctionDocumentSerie) =
            await this.ResolveDocumentTypeAndSerie(warehouseDocument);

        // Products are blocked before any number is generated or any row is written for the
        // correction.
        await this.BlockProducts(warehouseDocument, correctionPlan);

        // The accounting pattern falls back from the correction type to the WZ itself, then to an
        // empty string. The same inputs are passed again in FinalizeCorrectionDocument, except
        // that this call passes true where that one passes false.
        var generateNumberRequest = this.correctionRequestFactory.BuildGenerateDocumentNumberRequest(
            userName,
            operationDate,
            warehouseDocument.WarehouseCode,
            correctionDocumentType.AccountingPattern ?? warehouseDocument.AccountingPattern ?? string.Empty,
            correctionDocumentSerie.Code ?? string.Empty,
            correctionDocumentSerie.Template ?? string.Empty,
            correctionDocumentSerie.Numeration,
            true,
            warehouseDocument.InventoryId,
            correctionDocumentSerie.IsDepartment);

        var generatedNumber = await this.warehouseDocumentCorrectionRepository.GenerateDocumentNumberAsync(
            generateNumberRequest);

        var headerRequest = this.correctionRequestFactory.BuildCreateCorrectionHeaderRequest(
            userId,
            userName,
            operationDate,
            warehouseDocument,
            sourceDocumentType,
            correctionDocumentType,
            correctionDocumentSerie,
            generatedNumber);

        // This header id is the correctionDocumentId used by every position, delivery, workflow
        // and flag request that follows, so the header must exist before any of them.
        var correctionHeaderId =
            await this.warehouseDocumentCorrectionRepository.InsertCorrectionHeaderAsync(headerRequest);

        // Runs right after the header insert, before any position is added to the correction.
        await this.warehouseDocumentCorrectionRepository.CopyOwnFieldsForLinkedDocsAsync(correctionHeaderId);

        // Yields the WZ transaction value after all compensations and corrections, and the net
        // value of the correction document, which starts from zero.
        var (sourceTransactionValue, correctionDocumentValue) = await this.ProcessCorrectionPositions(
            warehouseDocument,
            correctionPlan,
            correctionHeaderId,
            isFullyReturned,
            operationDate);

        await this.FinalizeCorrectionDocument(
            warehouseDocument,
            headerRequest,
            correctionHeaderId,
            correctionPlan.Count,
            operationDate,
            sourceTransactionValue,
            correctionDocumentValue,
            userId,
            userName,
            isFullyReturned);

        return (warehouseDocument.Id, correctionHeaderId);
    }

    /// <summary>
    /// Checks run in this order, and the first one that fails throws. The document must have the WZ
    /// character, must not be a buffer document, and must not already have a correction. The last
    /// two throw their own domain exception types, so callers can tell them apart.
    /// </summary>
    private static void VerifyWarehouseDocument(
        WarehouseDocumentForCorrectionDto warehouseDocument,
        int saleDocumentId)
    {
        if (warehouseDocument.Character != LorvomexEnums.DocumentCharacter.WZ)
        {
            throw new InvalidOperationException($"Operacja niedozwolona dla dokumentow o typie innym niz WZ.");
        }

        if (warehouseDocument.IsBuffer)
        {
            throw new WarehouseDocumentNotIssuedException(
                $"Dokument WZ powiazany z dokumentem sprzedazy {saleDocumentId} nie zostal jeszcze wystawiony.");
        }

        if (warehouseDocument.HasCorrection)
        {
            throw new WarehouseDocumentAlreadyCorrectedException(
                $"Dokument WZ powiazany z dokumentem sprzedazy {saleDocumentId} ma juz wystawiona korekte.");
        }
    }

    /// <summary>
    /// Produces one plan entry per distinct sale position, holding the original quantity, the
    /// quantity left after the return, and the deliveries the returned quantity is taken from. Any
    /// bad entry throws before anything is written.
    /// </summary>
    private static List<CorrectionPlanPosition> BuildPlan(
        WarehouseDocumentForCorrectionDto warehouseDocument,
        IReadOnlyList<WarehouseDocumentCorrectionPosition> requestedPositions)
    {
        if (requestedPositions == null || requestedPositions.Count == 0)
        {
            throw new InvalidOperationException("Korekta WZ musi zawierac co najmniej jedna pozycje.");
        }

        // Duplicate sale position ids are merged by summing. Requests of 2 and 1 for the same
        // position become one request for 3.
        var requestedBySalePositionId = requestedPositions
            .GroupBy(x => x.SaleDocumentPositionId)
            .ToDictionary(x => x.Key, x => x.Sum(y => y.ReturnQuantity));

        // WZ positions without a sale position id are left out. ToDictionary throws if two WZ
        // positions share the same sale position id.
        var sourcePositions = warehouseDocument.Positions
            .Where(x => x.SalePositionId.HasValue)
            .ToDictionary(x => x.SalePositionId!.Value, x => x);

        var plan = new List<CorrectionPlanPosition>();

        foreach (var requested in requestedBySalePositionId)
        {
            // The check runs on the summed quantity, so zero or negative totals are rejected per
            // sale position, not per request line.
            if (requested.Value <= 0)
            {
                throw new InvalidOperationException($"Nieprawidlowa ilosc zwrotu dla pozycji sprzedazy {requested.Key}.");
            }

            if (!sourcePositions.TryGetValue(requested.Key, out var sourcePosition))
            {
                throw new InvalidOperationException($"Nie znaleziono pozycji WZ powiazanej z pozycja sprzedazy {requested.Key}.");
            }

            // The original quantity is the absolute record quantity. If that is zero, it falls
            // back to the sum of absolute delivery quantities.
            var originalQuantity = Math.Abs(sourcePosition.RecordQuantity) > 0m
                ? Math.Abs(sourcePosition.RecordQuantity)
                : sourcePosition.Deliveries.Sum(x => Math.Abs(x.Quantity));

            // Returning exactly the original quantity is allowed and leaves a corrected quantity
            // of zero.
            if (requested.Value > originalQuantity)
            {
                throw new InvalidOperationException($"Ilosc korekty przekracza ilosc pozycji WZ dla pozycji sprzedazy {requested.Key}.");
            }

            var remainingToConsume = requested.Value;
            var exhaustedDeliveries = new List<ExhaustedDelivery>();

            // Deliveries are consumed greedily in the order the position lists them. Each one's
            // value is taken pro rata to its quantity. For example, deliveries A (3 units, value
            // 30) and B (5 units, value 60) with a return of 4 give A 3 units worth 30 and B 1
            // unit worth 12.
            foreach (var delivery in sourcePosition.Deliveries)
            {
                if (remainingToConsume <= 0)
                {
                    break;
                }

                var availableQuantity = Math.Abs(delivery.Quantity);
                if (availableQuantity <= 0)
                {
                    continue;
                }

                var consumedQuantity = Math.Min(remainingToConsume, availableQuantity);
                var unitValue = availableQuantity > 0 ? Math.Abs(delivery.Value) / availableQuantity : 0m;
                exhaustedDeliveries.Add(new ExhaustedDelivery(delivery.DeliveryId, consumedQuantity, consumedQuantity * unitValue));
                remainingToConsume -= consumedQuantity;
            }

            // This triggers when the deliveries hold less than the requested quantity. For
            // example, a record quantity of 10 with deliveries summing to 6 and a request of 8
            // passes the earlier check but fails here.
            if (remainingToConsume > 0)
            {
                throw new InvalidOperationException($"Brak wystarczajacej ilosci dostaw dla pozycji sprzedazy {requested.Key}.");
            }

            // Entries for the same delivery id within one position are combined, so each delivery
            // appears once with its summed quantity and value.
            var mergedDeliveries = exhaustedDeliveries
                .GroupBy(x => x.DeliveryId)
                .Select(x => new ExhaustedDelivery(x.Key, x.Sum(y => y.Quantity), x.Sum(y => y.Value)))
                .ToList();

            plan.Add(new CorrectionPlanPosition(
                sourcePosition,
                originalQuantity,
                originalQuantity - requested.Value,
                mergedDeliveries));
        }

        // Sorting by position order number, then by position id, fixes the order in which
        // positions are written, whatever order the request came in.
        return plan
            .OrderBy(x => x.SourcePosition.OrderNumber)
            .ThenBy(x => x.SourcePosition.Id)
            .ToList();
    }

    /// <summary>
    /// Resolves three things in a chain. It finds the WZ's own type among cached WZ types, then the
    /// correction type named by that type's CorrectionTypeId among WZK types, then the series named
    /// by CorrectionSerieId among that correction type's series. A missing link or a correction
    /// type without a VAT registry throws.
    /// </summary>
    private async Task<(DocumentType SourceDocumentType, DocumentType CorrectionDocumentType, DocumentSerie CorrectionDocumentSerie)> ResolveDocumentTypeAndSerie(
        WarehouseDocumentForCorrectionDto warehouseDocument)
    {
        var documentTypes = await this.commonCache.GetDocumentTypes(LorvomexEnums.DocumentCharacter.WZ);
        var sourceType = documentTypes.FirstOrDefault(x => x.Id == warehouseDocument.DocumentTypeId)
                         ?? throw new InvalidOperationException("Nie znaleziono typu dokumentu WZ.");

        if (!sourceType.CorrectionTypeId.HasValue)
        {
            throw new InvalidOperationException(
                $"Brak konfiguracji skojarzonego typu korekty dla dokumentu WZ.");
        }

        if (!sourceType.CorrectionSerieId.HasValue)
        {
            throw new InvalidOperationException("Brak konfiguracji skojarzonej serii korekty dla dokumentu WZ.");
        }

        var correctionDocumentTypes = await this.commonCache.GetDocumentTypes(LorvomexEnums.DocumentCharacter.WZK);
        var correctionType = correctionDocumentTypes.FirstOrDefault(x => x.Id == sourceType.CorrectionTypeId.Value)
                             ?? throw new InvalidOperationException("Nie znaleziono typu dokumentu korekty WZ.");

        if (!correctionType.VatRegistry.HasValue)
        {
            throw new InvalidOperationException($"Typ dokumentu {correctionType.Code} nie ma ustawionego rejestru VAT.");
        }

        var series = await this.commonCache.GetDocumentSeries(correctionType.Id);
        var correctionSeries = series.FirstOrDefault(x => x.Id == sourceType.CorrectionSerieId.Value)
                               ?? throw new InvalidOperationException("Nie znaleziono serii dokumentu korekty WZ.");

        return (sourceType, correctionType, correctionSeries);
    }

    /// <summary>
    /// Sends one block request per distinct product in the plan, all scoped to the WZ's warehouse.
    /// Two plan entries for the same product produce a single block.
    /// </summary>
    private async Task BlockProducts(
        WarehouseDocumentForCorrectionDto warehouseDocument,
        IReadOnlyList<CorrectionPlanPosition> correctionPlan)
    {
        var productIds = correctionPlan
            .Select(x => x.SourcePosition.ProductId)
            .Distinct()
            .ToList();

        foreach (var productId in productIds)
        {
            var blockRequest = this.correctionRequestFactory.BuildBlockProductRequest(
                productId,
                warehouseDocument.WarehouseId);

            await this.warehouseDocumentCorrectionRepository.BlockProductAsync(blockRequest);
        }
    }

    /// <summary>
    /// For each plan entry it writes a compensation position that reverses the full original
    /// quantity, then a corrected position holding the remaining quantity. Each gets its operation,
    /// warehouse relation and, with a sale document, a sale relation. Both totals move by the same
    /// amounts. For a price of 12.50, an original quantity of 4 and a return of 1, compensation is
    /// 50 and corrected is 37.50. A WZ value of 100 ends at 87.50, and the correction value ends at
    /// -12.50.
    /// </summary>
    private async Task<(decimal SourceTransactionValue, decimal CorrectionDocumentValue)> ProcessCorrectionPositions(
        WarehouseDocumentForCorrectionDto document,
        IReadOnlyList<CorrectionPlanPosition> correctionPlan,
        int correctionDocumentId,
        bool isFullyReturned,
        DateTime settlementDate)
    {
        var sourceTransactionValue = document.Value;
        var correctionDocumentValue = 0m;

        foreach (var plan in correctionPlan)
        {
            // Each plan entry needs a positive source operation id, because both relations below
            // point at it.
            if (plan.SourcePosition.SourceOperationId <= 0)
            {
                throw new InvalidOperationException($"Nie odnaleziono operacji OP dla pozycji o ID {plan.SourcePosition.Id}.");
            }

            // With a sale document, every position must carry its sale position operation id,
            // since the sale relations below use it.
            if (document.HasSaleDocument)
            {
                if (!plan.SourcePosition.SalePositionOperationId.HasValue)
                {
                    throw new InvalidOperationException($"Nie odnaleziono operacji sprzedazy dla pozycji o ID {plan.SourcePosition.Id}.");
                }
            }

            // A fully returned position, with nothing left, is written as Limited; otherwise it is
            // written as Movement. Both positions of the entry use the same type.
            var positionType = plan.CorrectedQuantity == 0m
                ? (short)LorvomexEnums.WarehousePositionType.Limited
                : (short)LorvomexEnums.WarehousePositionType.Movement;

            // The compensation value covers the whole original quantity, not just the returned
            // part, and is rounded before it changes either total.
            var compensationValue = Calculator.RoundValue(plan.SourceQuantity * plan.SourcePosition.Price);
            sourceTransactionValue -= compensationValue;
            correctionDocumentValue -= compensationValue;

            var compensationPositionRequest = this.correctionRequestFactory.BuildCompensationPositionRequest(
                correctionDocumentId,
                document,
                plan.SourcePosition,
                settlementDate,
                positionType,
                plan.SourceQuantity,
                compensationValue);

            var compensationPositionId = await this.warehouseDocumentCorrectionRepository.InsertCorrectionPositionAsync(compensationPositionRequest);

            // The corrected value on the transaction is 0 when the whole document is returned.
            // Otherwise it is the running transaction value when there is a sale document, and the
            // negated compensation value when there is not.
            var initialCorrectedValue = isFullyReturned
                ? 0m
                : document.HasSaleDocument
                    ? sourceTransactionValue
                    : -compensationValue;

            var updateTransactionRequest = this.correctionRequestFactory.BuildWarehouseTransactionRequest(
                document,
                settlementDate,
                sourceTransactionValue,
                initialCorrectedValue,
                isFullyReturned || document.HasSaleDocument);

            // The transaction is updated after each write in this sequence, so it always shows the
            // running value at that point of the loop.
            await this.warehouseDocumentCorrectionRepository.UpdateTransactionAsync(updateTransactionRequest);

            var compensationOperationRequest = this.correctionRequestFactory.BuildCompensationOperationRequest(
                plan.SourcePosition,
                document.TransactionId,
                compensationPositionId,
                settlementDate,
                Math.Abs(plan.SourceQuantity),
                Math.Abs(compensationValue));

            var compensationOperation = await this.warehouseDocumentCorrectionRepository.InsertCorrectionOperationAsync(
                compensationOperationRequest);

            // After the compensation operation, the corrected value drops to 0 when there is no
            // sale document. With a sale document it stays at the running value.
            updateTransactionRequest = this.correctionRequestFactory.BuildWarehouseTransactionRequest(
                document,
                settlementDate,
                sourceTransactionValue,
                isFullyReturned
                    ? 0m
                    : document.HasSaleDocument ? sourceTransactionValue : 0m,
                isFullyReturned || document.HasSaleDocument);

            await this.warehouseDocumentCorrectionRepository.UpdateTransactionAsync(updateTransactionRequest);

            // The compensation relation links to the source operation with positive quantity and
            // value and the ChargeStep flag. The sale relation below mirrors it with negated
            // amounts.
            var compensationRelationRequest = this.correctionRequestFactory.BuildWarehouseRelationRequest(
                compensationOperation,
                plan.SourcePosition.SourceOperationId,
                Math.Abs(plan.SourceQuantity),
                Math.Abs(compensationValue),
                settlementDate,
                flag: (short)LorvomexEnums.DocumentRelationType.ChargeStep);

            await this.warehouseDocumentCorrectionRepository.InsertRelationAsync(compensationRelationRequest);

            if (document.HasSaleDocument)
            {
                var saleCompensationRelationRequest = this.correctionRequestFactory.BuildSaleRelationRequest(
                    plan.SourcePosition.SalePositionOperationId!.Value,
                    plan.SourcePosition.SourceOperationId,
                    -Math.Abs(plan.SourceQuantity),
                    -Math.Abs(compensationValue),
                    settlementDate);

                await this.warehouseDocumentCorrectionRepository.InsertRelationAsync(saleCompensationRelationRequest);
            }

            // When the corrected quantity is zero this value is zero, and the totals and the two
            // transaction updates are skipped. The corrected position, its operation and its
            // relations are still written with zero amounts.
            var correctedValue = Calculator.RoundValue(plan.CorrectedQuantity * plan.SourcePosition.Price);

            if (plan.CorrectedQuantity > 0)
            {
                sourceTransactionValue += correctedValue;
                correctionDocumentValue += correctedValue;
            }

            var correctedPositionRequest = this.correctionRequestFactory.BuildCorrectedPositionRequest(
                correctionDocumentId,
                document,
                plan.SourcePosition,
                settlementDate,
                positionType,
                plan.CorrectedQuantity,
                correctedValue);

            var correctedPositionId = await this.warehouseDocumentCorrectionRepository.InsertCorrectionPositionAsync(correctedPositionRequest);

            if (plan.CorrectedQuantity > 0)
            {
                updateTransactionRequest = this.correctionRequestFactory.BuildWarehouseTransactionRequest(
                    document,
                    settlementDate,
                    sourceTransactionValue,
                    document.HasSaleDocument ? sourceTransactionValue : correctedValue,
                    isFullyReturned || document.HasSaleDocument);

                await this.warehouseDocumentCorrectionRepository.UpdateTransactionAsync(updateTransactionRequest);
            }

            var correctedOperationRequest = this.correctionRequestFactory.BuildCorrectedOperationRequest(
                plan.SourcePosition,
                document.TransactionId,
                correctedPositionId,
                settlementDate,
                plan.CorrectedQuantity,
                correctedValue);

            var correctedOperation = await this.warehouseDocumentCorrectionRepository.InsertCorrectionOperationAsync(correctedOperationRequest);

            if (plan.CorrectedQuantity > 0)
            {
                updateTransactionRequest = this.correctionRequestFactory.BuildWarehouseTransactionRequest(
                    document,
                    settlementDate,
                    sourceTransactionValue,
                    document.HasSaleDocument ? sourceTransactionValue : 0,
                    isFullyReturned || document.HasSaleDocument);

                await this.warehouseDocumentCorrectionRepository.UpdateTransactionAsync(updateTransactionRequest);
            }

            // The corrected relation carries the negated corrected quantity and value with the
            // ConnectionAssignedCopy flag. The sale relation below carries them positive, opposite
            // to the compensation pair.
            var correctedRelationRequest = this.correctionRequestFactory.BuildWarehouseRelationRequest(
                correctedOperation,
                plan.SourcePosition.SourceOperationId,
                -plan.CorrectedQuantity,
                -correctedValue,
                settlementDate,
                flag: (short)LorvomexEnums.DocumentRelationType.ConnectionAssignedCopy);

            await this.warehouseDocumentCorrectionRepository.InsertRelationAsync(correctedRelationRequest);

            if (document.HasSaleDocument)
            {
                var correctedSaleRelationRequest = this.correctionRequestFactory.BuildSaleRelationRequest(
                    plan.SourcePosition.SalePositionOperationId!.Value,
                    plan.SourcePosition.SourceOperationId,
                    plan.CorrectedQuantity,
                    correctedValue,
                    settlementDate);

                await this.warehouseDocumentCorrectionRepository.InsertRelationAsync(correctedSaleRelationRequest);
            }

            // Source operations are updated only after both positions and their relations exist.
            // The deliveries found in BuildPlan are then attached to the corrected position, not
            // to the compensation position.
            await this.UpdateSourceOperations(document, plan, settlementDate);
            await this.InsertDeliveriesForCorrectedPosition(correctedPositionId, correctionDocumentId, plan.ExhaustedDeliveries);
        }

        var settledTransactionValue = sourceTransactionValue;
        var finalCorrectionDocumentValue = correctionDocumentValue;

        return (settledTransactionValue, finalCorrectionDocumentValue);
    }

    /// <summary>
    /// Rewrites the source warehouse operation with the original quantity and its rounded value as
    /// the quantity. The remaining quantity and its rounded value are the settled amounts. With a
    /// sale document, it makes the same change to the sale operation.
    /// </summary>
    private async Task UpdateSourceOperations(
        WarehouseDocumentForCorrectionDto document,
        CorrectionPlanPosition plan,
        DateTime settlementDate)
    {
        var sourceOperationQuantity = Math.Abs(plan.SourceQuantity);
        var sourceOperationValue = Calculator.RoundValue(sourceOperationQuantity * plan.SourcePosition.Price);
        var sourceOperationSettledQuantity = plan.CorrectedQuantity;
        var sourceOperationSettledValue = Calculator.RoundValue(sourceOperationSettledQuantity * plan.SourcePosition.Price);
        // This flag is per position and means only that this position has nothing left. It differs
        // from the document-wide flag of the same name in the calling method.
        var isFullyReturned = plan.CorrectedQuantity == 0m;

        var sourceWarehouseOperationUpdate = this.correctionRequestFactory.BuildSourceWarehouseOperationRequest(
            document,
            plan.SourcePosition,
            settlementDate,
            sourceOperationQuantity,
            sourceOperationValue,
            sourceOperationSettledQuantity,
            sourceOperationSettledValue,
            isFullyReturned);

        await this.warehouseDocumentCorrectionRepository.UpdateOperationAsync(sourceWarehouseOperationUpdate);

        if (document.HasSaleDocument)
        {
            // The sale operation update needs the sale position operation id, the sale position id
            // and the sale document transaction id; any one of them missing throws before the
            // update.
            if (!plan.SourcePosition.SalePositionOperationId.HasValue
                || !plan.SourcePosition.SalePositionId.HasValue
                || !document.SaleDocumentTransactionId.HasValue)
            {
                throw new InvalidOperationException($"Brak pelnych danych operacji sprzedazowej dla pozycji o ID {plan.SourcePosition.Id}.");
            }

            var sourceSaleOperationUpdate = this.correctionRequestFactory.BuildSourceSaleOperationRequest(
                document,
                plan.SourcePosition,
                sourceOperationQuantity,
                sourceOperationSettledQuantity,
                sourceOperationSettledValue);

            await this.warehouseDocumentCorrectionRepository.UpdateOperationAsync(sourceSaleOperationUpdate);
        }
    }

    /// <summary>
    /// Writes one delivery assignment per delivery with a positive quantity. Each carries the
    /// quantity and pro rata value found in BuildPlan, linked to both the corrected position and
    /// the correction document.
    /// </summary>
    private async Task InsertDeliveriesForCorrectedPosition(
        int correctedPositionId,
        int correctionDocumentId,
        IReadOnlyList<ExhaustedDelivery> deliveries)
    {
        foreach (var delivery in deliveries.Where(x => x.Quantity > 0))
        {
            var insertDeliveryRequest = this.correctionRequestFactory.BuildInsertDeliveryRequest(
                correctedPositionId,
                correctionDocumentId,
                delivery.DeliveryId,
                delivery.Quantity,
                delivery.Value);

            await this.warehouseDocumentCorrectionRepository.InsertDeliveryAssignmentAsync(insertDeliveryRequest);
        }
    }

    /// <summary>
    /// Order matters here. The sale side is settled and its transaction updated first. Then a final
    /// number is generated and stored on the header together with the correction value. After that
    /// come the workflow, the correction flag on the WZ and the issue call, then cost
    /// recalculation. The WZ is marked settled only when everything was returned.
    /// </summary>
    private async Task FinalizeCorrectionDocument(
        WarehouseDocumentForCorrectionDto document,
        CreateCorrectionHeaderRequest headerRequest,
        int correctionDocumentId,
        int correctionPositionsCount,
        DateTime operationDate,
        decimal sourceTransactionValue,
        decimal correctionDocumentValue,
        int userId,
        string userName,
        bool isFullyReturned)
    {
        // Stays null when there is no sale document, so the second transaction update further down
        // is skipped.
        UpdateSaleDocumentTransactionRequest saleDocumentTransactionUpdate = null;

        if (document.HasSaleDocument)
        {
            if (!document.SaleDocumentId.HasValue)
            {
                throw new InvalidOperationException("Brak identyfikatora dokumentu sprzedazy dla korekty WZ.");
            }

            var saleDocumentSettlementUpdate = this.correctionRequestFactory.BuildSaleDocumentSettlementRequest(
                document.SaleDocumentId.Value);

            await this.warehouseDocumentCorrectionRepository.UpdateSaleDocumentSettlementAsync(saleDocumentSettlementUpdate);

            // This request is built once and sent twice: here, and again after the sale cost
            // recalculation and the proportional cost adjustment.
            saleDocumentTransactionUpdate = this.correctionRequestFactory.BuildSaleDocumentTransactionUpdateRequest(
                document,
                correctionPositionsCount,
                sourceTransactionValue,
                isFullyReturned);

            await this.warehouseDocumentCorrectionRepository.UpdateSaleDocumentTransactionAsync(
                saleDocumentTransactionUpdate);
        }

        // The second number request repeats the inputs of the first one but passes false, and its
        // result replaces the header's number below.
        var generateNumberRequest = this.correctionRequestFactory.BuildGenerateDocumentNumberRequest(
            userName,
            operationDate,
            document.WarehouseCode,
            headerRequest.CorrectionDocumentType.AccountingPattern ?? document.AccountingPattern ?? string.Empty,
            headerRequest.CorrectionDocumentSerie.Code ?? string.Empty,
            headerRequest.CorrectionDocumentSerie.Template ?? string.Empty,
            headerRequest.CorrectionDocumentSerie.Numeration,
            false,
            document.InventoryId,
            headerRequest.CorrectionDocumentSerie.IsDepartment);

        var generatedNumber = await this.warehouseDocumentCorrectionRepository.GenerateDocumentNumberAsync(
            generateNumberRequest);

        // The header takes the net correction value from ProcessCorrectionPositions, which is
        // negative when goods are returned.
        var updateHeaderRequest = this.correctionRequestFactory.BuildUpdateCorrectionHeaderRequest(
            correctionDocumentId,
            headerRequest,
            correctionDocumentValue,
            generatedNumber);

        await this.warehouseDocumentCorrectionRepository.UpdateCorrectionHeaderAsync(updateHeaderRequest);

        var workflowRequest = this.correctionRequestFactory.BuildWorkflowRequest(correctionDocumentId, userId);
        await this.warehouseDocumentCorrectionRepository.ExecuteWorkflowAsync(workflowRequest);

        // Links the source WZ to this correction. This is the link VerifyWarehouseDocument later
        // sees through HasCorrection, rejecting a second correction.
        var setCorrectionFlagRequest = this.correctionRequestFactory.BuildSetCorrectionFlagRequest(
            document.Id,
            correctionDocumentId);

        await this.warehouseDocumentCorrectionRepository.SetCorrectionFlagAsync(setCorrectionFlagRequest);

        var issueCorrectionRequest = this.correctionRequestFactory.BuildIssueCorrectionRequest(
            correctionDocumentId,
            document,
            headerRequest.CorrectionDocumentType,
            headerRequest.CorrectionDocumentSerie,
            userId,
            userName,
            operationDate);

        await this.warehouseDocumentCorrectionRepository.IssueCorrectionAsync(issueCorrectionRequest);

        if (document.HasSaleDocument)
        {
            if (document.SaleDocumentId.HasValue)
            {
                // Sale cost is recalculated only after the correction has been issued, using both
                // the sale document and the WZ ids.
                var recalculateSaleCostRequest = this.correctionRequestFactory.BuildRecalculateSaleCostRequest(
                    document.SaleDocumentId.Value,
                    document.Id);

                await this.warehouseDocumentCorrectionRepository.RecalculateSaleCostAsync(recalculateSaleCostRequest);
            }
        }

        if (document.HasSaleDocument)
        {
            if (document.SaleDocumentTransactionId.HasValue)
            {
                var proportionalSaleCostRequest = this.correctionRequestFactory.BuildProportionalSaleCostRequest(
                    document.SaleDocumentTransactionId.Value);

                await this.warehouseDocumentCorrectionRepository.AdjustCostsProportionallyAsync(
                    proportionalSaleCostRequest);
            }

            if (saleDocumentTransactionUpdate != null)
            {
                await this.warehouseDocumentCorrectionRepository.UpdateSaleDocumentTransactionAsync(
                    saleDocumentTransactionUpdate);
            }
        }

        // Uses the document-wide flag, so a partly returned WZ is left unsettled even when some of
        // its positions were returned in full.
        if (isFullyReturned)
        {
            var markSettledRequest = this.correctionRequestFactory.BuildMarkWarehouseDocumentSettledRequest(
                document.Id);

            await this.warehouseDocumentCorrectionRepository.MarkWarehouseDocumentSettledAsync(markSettledRequest);
        }
    }

    /// <summary>
    /// SourceQuantity is the position's original quantity before the return; CorrectedQuantity is
    /// what remains after it, so their difference is the returned quantity.
    /// </summary>
    private sealed record CorrectionPlanPosition(
        WarehouseDocumentPositionForCorrectionDto SourcePosition,
        decimal SourceQuantity,
        decimal CorrectedQuantity,
        IReadOnlyList<ExhaustedDelivery> ExhaustedDeliveries);

    /// <summary>
    /// Quantity and value taken from one delivery for a returned quantity. Value is that delivery's
    /// unit value times the quantity taken, summed when merged.
    /// </summary>
    private sealed record ExhaustedDelivery(int DeliveryId, decimal Quantity, decimal Value);
}
