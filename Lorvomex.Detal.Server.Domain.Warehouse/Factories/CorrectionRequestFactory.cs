/*
 * Builds the request objects a warehouse-document correction sends to its repository layer,
 * mapping fields from the source document, its positions, the chosen type and series, and the
 * generated number. It does no I/O and keeps no state beyond its constants, so calls can come in
 * any order except one: BuildUpdateCorrectionHeaderRequest reuses the header request returned by
 * BuildCreateCorrectionHeaderRequest, so the caller must keep that object. Position builders come
 * in pairs. The compensation request negates the source quantity and value and passes true; the
 * corrected request passes its values unchanged with false. Monetary totals on headers,
 * transactions and deliveries go through Calculator.RoundValue.
 */
using Lorvomex.Detal.Server.Domain.Warehouse.Repository;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Factories;

public class CorrectionRequestFactory : ICorrectionRequestFactory
{
    private const int OwnerBaseWarehouseDocument = 33;
    /// <summary>
    /// Owner base stamped on the compensation and corrected operation requests and on the source
    /// warehouse operation update.
    /// </summary>
    private const int OwnerBaseWarehousePosition = 37;
    /// <summary>
    /// Owner base used only by the source sale operation update.
    /// </summary>
    private const int OwnerBaseSalePosition = 18;

    public BlockProductRequest BuildBlockProductRequest(int productId, int warehouseId)
    {
        return new BlockProductRequest(productId, warehouseId);
    }

    /// <summary>
    /// Copies the source document's identity, warehouse, inventory, contractor and accounting
    /// fields. The code, serie number and period come from generatedDocumentNumber, and the
    /// department flag comes from the correction series.
    /// </summary>
    public CreateCorrectionHeaderRequest BuildCreateCorrectionHeaderRequest(
        int userId,
        string userName,
        DateTime operationDate,
        WarehouseDocumentForCorrectionDto sourceDocument,
        DocumentType sourceDocumentType,
        DocumentType correctionDocumentType,
        DocumentSerie correctionDocumentSerie,
        GeneratedDocumentNumber generatedDocumentNumber)
    {
        return new CreateCorrectionHeaderRequest(
            userId,
            userName,
            operationDate,
            sourceDocument.WarehouseCode,
            sourceDocument.Id,
            sourceDocument.WarehouseId,
            sourceDocument.InventoryId,
            sourceDocument.Marker,
            sourceDocument.KindId,
            sourceDocument.CatalogId,
            sourceDocument.Value,
            sourceDocument.ContractorId,
            sourceDocument.ContractorAddressId,
            sourceDocument.ContractorDepartmentId,
            sourceDocument.AccountingPattern,
            sourceDocumentType,
            correctionDocumentType,
            correctionDocumentSerie,
            generatedDocumentNumber.DocumentCode,
            generatedDocumentNumber.SerieNumber,
            generatedDocumentNumber.Period,
            correctionDocumentSerie.IsDepartment);
    }

    public GenerateDocumentNumberRequest BuildGenerateDocumentNumberRequest(
        string userName,
        DateTime operationDate,
        string warehouseCode,
        string accountingPattern,
        string seriesCode,
        string numberTemplate,
        LorvomexEnums.DocumentSerieNumeration numerationType,
        bool isBuffer,
        int warehouseId,
        bool serieIsDepartment)
    {
        return new GenerateDocumentNumberRequest(
            userName,
            operationDate,
            warehouseCode,
            accountingPattern,
            seriesCode,
            numberTemplate,
            numerationType,
            isBuffer,
            warehouseId,
            serieIsDepartment);
    }

    /// <summary>
    /// Reverses the source position. With sourceQuantity 5 and sourceValue 120.50 the request
    /// carries -5 and -120.50 with the flag true. The accounting pattern falls back from the
    /// position to the document, then to an empty string.
    /// </summary>
    public InsertCorrectionPositionRequest BuildCompensationPositionRequest(
        int correctionDocumentId,
        WarehouseDocumentForCorrectionDto sourceDocument,
        WarehouseDocumentPositionForCorrectionDto sourcePosition,
        DateTime operationDate,
        short positionType,
        decimal sourceQuantity,
        decimal sourceValue)
    {
        return new InsertCorrectionPositionRequest(
            correctionDocumentId,
            sourcePosition.OrderNumber,
            sourcePosition.ProductId,
            sourcePosition.ProductCode,
            sourcePosition.Description,
            sourcePosition.UserUnit,
            sourcePosition.RecordUnit,
            sourcePosition.QuantityPerSet,
            sourcePosition.Price,
            sourcePosition.AccountingPattern ?? sourceDocument.AccountingPattern ?? string.Empty,
            sourcePosition.ForeignCode,
            sourcePosition.Register,
            sourcePosition.Id,
            sourceDocument.InventoryId,
            sourceDocument.ContractorId,
            operationDate,
            positionType,
            -sourceQuantity,
            -sourceValue,
            true,
            sourceDocument.Id);
    }

    /// <summary>
    /// Uses the same field mapping as the compensation request, so both lines for a position share
    /// order number, product, units and price. Quantity and value are passed unchanged, with the
    /// flag false.
    /// </summary>
    public InsertCorrectionPositionRequest BuildCorrectedPositionRequest(
        int correctionDocumentId,
        WarehouseDocumentForCorrectionDto sourceDocument,
        WarehouseDocumentPositionForCorrectionDto sourcePosition,
        DateTime operationDate,
        short positionType,
        decimal correctedQuantity,
        decimal correctedValue)
    {
        return new InsertCorrectionPositionRequest(
            correctionDocumentId,
            sourcePosition.OrderNumber,
            sourcePosition.ProductId,
            sourcePosition.ProductCode,
            sourcePosition.Description,
            sourcePosition.UserUnit,
            sourcePosition.RecordUnit,
            sourcePosition.QuantityPerSet,
            sourcePosition.Price,
            sourcePosition.AccountingPattern ?? sourceDocument.AccountingPattern ?? string.Empty,
            sourcePosition.ForeignCode,
            sourcePosition.Register,
            sourcePosition.Id,
            sourceDocument.InventoryId,
            sourceDocument.ContractorId,
            operationDate,
            positionType,
            correctedQuantity,
            correctedValue,
            false,
            sourceDocument.Id);
    }

    /// <summary>
    /// Unlike the position builder, this does not negate quantity or value, so the caller supplies
    /// the sign; the operation type is CPozWM.
    /// </summary>
    public InsertCorrectionOperationRequest BuildCompensationOperationRequest(
        WarehouseDocumentPositionForCorrectionDto sourcePosition,
        int transactionId,
        int ownerId,
        DateTime settlementDate,
        decimal quantity,
        decimal value)
    {
        return new InsertCorrectionOperationRequest(
            (short)OperationType.CPozWM,
            ownerId,
            sourcePosition.ForeignCode,
            sourcePosition.ProductCode,
            sourcePosition.ProductId,
            transactionId,
            settlementDate,
            quantity,
            value,
            OwnerBaseWarehousePosition,
            (short)3);
    }

    /// <summary>
    /// Identical to the compensation operation except that the operation type is KPozWM.
    /// </summary>
    public InsertCorrectionOperationRequest BuildCorrectedOperationRequest(
        WarehouseDocumentPositionForCorrectionDto sourcePosition,
        int transactionId,
        int ownerId,
        DateTime settlementDate,
        decimal quantity,
        decimal value)
    {
        return new InsertCorrectionOperationRequest(
            (short)OperationType.KPozWM,
            ownerId,
            sourcePosition.ForeignCode,
            sourcePosition.ProductCode,
            sourcePosition.ProductId,
            transactionId,
            settlementDate,
            quantity,
            value,
            OwnerBaseWarehousePosition,
            (short)3);
    }

    /// <summary>
    /// The caller chooses the flag; the second argument is always 1.
    /// </summary>
    public InsertRelationRequest BuildWarehouseRelationRequest(
        int firstOperationId,
        int secondOperationId,
        decimal quantity,
        decimal value,
        DateTime date,
        short flag)
    {
        return new InsertRelationRequest(flag, (short)1, firstOperationId, secondOperationId, quantity, value, date);
    }

    /// <summary>
    /// Same shape as the warehouse relation, but the flag is fixed to CPozDSp and the sale
    /// operation comes first.
    /// </summary>
    public InsertRelationRequest BuildSaleRelationRequest(
        int saleOperationId,
        int warehouseOperationId,
        decimal quantity,
        decimal value,
        DateTime date)
    {
        return new InsertRelationRequest((short)FlagValue.CPozDSp, (short)1, saleOperationId, warehouseOperationId, quantity, value, date);
    }

    /// <summary>
    /// A settled transaction gets FullySettled, zero unsettled items and the settlement date.
    /// Otherwise it gets New, one unsettled item per source position, and a null date. The
    /// transaction value is always rounded.
    /// </summary>
    public UpdateWarehouseTransactionRequest BuildWarehouseTransactionRequest(
        WarehouseDocumentForCorrectionDto sourceDocument,
        DateTime settlementDate,
        decimal transactionValue,
        decimal settledValue,
        bool isSettled)
    {
        var status = isSettled ? TransactionSettlementStatus.FullySettled : TransactionSettlementStatus.New;
        var unsettledItemsCount = isSettled
            ? 0
            : sourceDocument.Positions.Count;
        // The settled amount is rounded only when there is no linked sale document; with a sale
        // document it passes through as given.
        var settledAmount = sourceDocument.HasSaleDocument
            ? settledValue
            : Calculator.RoundValue(settledValue);

        return new UpdateWarehouseTransactionRequest(
            sourceDocument.TransactionId,
            sourceDocument.Id,
            sourceDocument.DocumentNumber,
            sourceDocument.ContractorId,
            sourceDocument.InventoryId,
            sourceDocument.Date,
            isSettled ? settlementDate : null,
            sourceDocument.MaturityDate,
            unsettledItemsCount,
            Calculator.RoundValue(transactionValue),
            settledAmount,
            status);
    }

    public UpdateSaleDocumentTransactionRequest BuildSaleDocumentTransactionUpdateRequest(
        WarehouseDocumentForCorrectionDto sourceDocument,
        int correctionPositionsCount,
        decimal sourceTransactionValue,
        bool isFullyReturned)
    {
        // All three sale-document fields must be present. If any is null this throws
        // InvalidOperationException before a request is built.
        if (!sourceDocument.SaleDocumentTransactionId.HasValue ||
            !sourceDocument.SaleDocumentId.HasValue ||
            !sourceDocument.SaleDocumentDepartment.HasValue)
        {
            throw new InvalidOperationException("Brak danych transakcji dokumentu sprzedazy dla korekty WZ.");
        }

        // The status is always PartiallySettled whatever isFullyReturned says, and a missing sale
        // document code becomes an empty string.
        return new UpdateSaleDocumentTransactionRequest(
            sourceDocument.SaleDocumentTransactionId.Value,
            sourceDocument.SaleDocumentId.Value,
            sourceDocument.SaleDocumentCode ?? string.Empty,
            sourceDocument.ContractorId,
            sourceDocument.SaleDocumentDepartment.Value,
            sourceDocument.Date,
            sourceDocument.MaturityDate,
            correctionPositionsCount,
            Calculator.RoundValue(sourceTransactionValue),
            isFullyReturned,
            TransactionSettlementStatus.PartiallySettled);
    }

    public UpdateOperationRequest BuildSourceWarehouseOperationRequest(
        WarehouseDocumentForCorrectionDto sourceDocument,
        WarehouseDocumentPositionForCorrectionDto sourcePosition,
        DateTime settlementDate,
        decimal sourceQuantity,
        decimal sourceValue,
        decimal correctedQuantity,
        decimal correctedValue,
        bool isSettled)
    {
        // With a linked sale document, the operation is marked settled (1) with settlementDate and
        // keeps the full source quantity and value in both pairs; corrected amounts and isSettled
        // are ignored.
        if (sourceDocument.HasSaleDocument)
        {
            return new UpdateOperationRequest(
                sourcePosition.SourceOperationId,
                0,
                (short)OperationType.PozMRwSp,
                OwnerBaseWarehousePosition,
                sourcePosition.Id,
                sourcePosition.ForeignCode ?? sourcePosition.ProductCode ?? string.Empty,
                sourcePosition.ProductId,
                sourceDocument.TransactionId,
                1,
                settlementDate,
                sourceQuantity,
                sourceQuantity,
                sourceValue,
                sourceValue);
        }

        // Without a sale document, the remaining amounts are source minus corrected. For example,
        // quantity 10 with 4 corrected leaves 6. The settled flag and date are set only when
        // isSettled is true. The product key falls back from the foreign code to the product code,
        // then to an empty string.
        return new UpdateOperationRequest(
            sourcePosition.SourceOperationId,
            0,
            (short)OperationType.PozMRwSp,
            OwnerBaseWarehousePosition,
            sourcePosition.Id,
            sourcePosition.ForeignCode ?? sourcePosition.ProductCode ?? string.Empty,
            sourcePosition.ProductId,
            sourceDocument.TransactionId,
            isSettled ? (short)1 : (short)0,
            isSettled ? settlementDate : null,
            sourceQuantity,
            sourceQuantity - correctedQuantity,
            sourceValue,
            sourceValue - correctedValue);
    }

    public UpdateOperationRequest BuildSourceSaleOperationRequest(
        WarehouseDocumentForCorrectionDto sourceDocument,
        WarehouseDocumentPositionForCorrectionDto sourcePosition,
        decimal sourceQuantity,
        decimal correctedQuantity,
        decimal correctedValue)
    {
        // Missing sale position operation id, sale position id or sale transaction id become 0.
        // The operation stays unsettled with a null date, and correctedValue fills both value
        // fields.
        return new UpdateOperationRequest(
            sourcePosition.SalePositionOperationId ?? 0,
            0,
            (short)OperationType.PozDSp,
            OwnerBaseSalePosition,
            sourcePosition.SalePositionId ?? 0,
            sourcePosition.ForeignCode ?? sourcePosition.ProductCode ?? string.Empty,
            sourcePosition.ProductId,
            sourceDocument.SaleDocumentTransactionId ?? 0,
            0,
            null,
            sourceQuantity,
            correctedQuantity,
            correctedValue,
            correctedValue);
    }

    /// <summary>
    /// Negates both the quantity and the rounded value, so quantity 3 becomes -3. Note the argument
    /// order: deliveryId precedes quantity, and correctionDocumentId comes last.
    /// </summary>
    public InsertDeliveryAssignmentRequest BuildInsertDeliveryRequest(
        int correctionPositionId,
        int correctionDocumentId,
        int deliveryId,
        decimal quantity,
        decimal value)
    {
        return new InsertDeliveryAssignmentRequest(
            correctionPositionId,
            deliveryId,
            -quantity,
            -Calculator.RoundValue(value),
            correctionDocumentId);
    }

    public UpdateSaleDocumentSettlementRequest BuildSaleDocumentSettlementRequest(int saleDocumentId)
    {
        return new UpdateSaleDocumentSettlementRequest(saleDocumentId);
    }

    /// <summary>
    /// Rebuilds the header from the create request, replacing only the value, rounded, and the
    /// document number fields. Any other change must be made to the create request itself.
    /// </summary>
    public UpdateCorrectionHeaderRequest BuildUpdateCorrectionHeaderRequest(
        int correctionDocumentId,
        CreateCorrectionHeaderRequest headerRequest,
        decimal correctionValue,
        GeneratedDocumentNumber documentNumber)
    {
        return new UpdateCorrectionHeaderRequest(
            correctionDocumentId,
            headerRequest.UserId,
            headerRequest.UserName,
            headerRequest.DocumentDate,
            headerRequest.WarehouseDocumentId,
            headerRequest.InventoryId,
            headerRequest.Marker,
            headerRequest.KindId,
            headerRequest.CatalogId,
            headerRequest.ContractorId,
            headerRequest.ContractorAddressId,
            headerRequest.ContractorDepartmentId,
            headerRequest.AccountingPattern,
            Calculator.RoundValue(correctionValue),
            headerRequest.CorrectionDocumentType,
            headerRequest.CorrectionDocumentSerie,
            documentNumber.DocumentCode,
            documentNumber.SerieNumber,
            headerRequest.SerieIsDepartment,
            documentNumber.Period);
    }

    public WorkflowRequest BuildWorkflowRequest(int documentId, int userId)
    {
        // The two trailing workflow arguments are always null.
        return new WorkflowRequest(documentId, userId, null, null);
    }

    public SetCorrectionFlagRequest BuildSetCorrectionFlagRequest(int sourceDocumentId, int correctionDocumentId)
    {
        // Links the source document to the correction with the Gotowe flag.
        return new SetCorrectionFlagRequest(sourceDocumentId, correctionDocumentId, (short)FlagValue.Gotowe);
    }

    public IssueCorrectionRequest BuildIssueCorrectionRequest(
        int correctionDocumentId,
        WarehouseDocumentForCorrectionDto sourceDocument,
        DocumentType correctionDocumentType,
        DocumentSerie correctionDocumentSerie,
        int userId,
        string userName,
        DateTime operationDate)
    {
        // The accounting pattern falls back from the correction type to the source document, then
        // to an empty string. A null series code or template becomes empty. The inventory id is
        // sent only for department series, otherwise 0.
        return new IssueCorrectionRequest(
            correctionDocumentId,
            sourceDocument.TransactionId,
            operationDate,
            userId,
            userName,
            sourceDocument.WarehouseCode,
            correctionDocumentType.AccountingPattern ?? sourceDocument.AccountingPattern ?? string.Empty,
            correctionDocumentSerie.Code ?? string.Empty,
            correctionDocumentSerie.Template ?? string.Empty,
            correctionDocumentSerie.IsDepartment ? sourceDocument.InventoryId : 0);
    }

    public RecalculateSaleCostRequest BuildRecalculateSaleCostRequest(int saleDocumentId, int warehouseDocumentId)
    {
        return new RecalculateSaleCostRequest(saleDocumentId, warehouseDocumentId, 1, 0, 1, 1, 1);
    }

    public ProportionalSaleCostRequest BuildProportionalSaleCostRequest(int saleDocumentTransactionId)
    {
        return new ProportionalSaleCostRequest(saleDocumentTransactionId);
    }

    public MarkWarehouseDocumentSettledRequest BuildMarkWarehouseDocumentSettledRequest(int warehouseDocumentId)
    {
        return new MarkWarehouseDocumentSettledRequest(warehouseDocumentId);
    }
}
