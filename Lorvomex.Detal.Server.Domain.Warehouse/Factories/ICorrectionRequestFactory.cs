/*
 * Declares synchronous builders that turn caller-supplied values into the request objects that
 * IWarehouseDocumentCorrectionRepository methods accept, keeping request assembly apart from
 * storage calls. The types fix part of the call order: the GeneratedDocumentNumber given to the
 * header builder is what GenerateDocumentNumberAsync returns for a GenerateDocumentNumberRequest.
 * The header update builder also needs the CreateCorrectionHeaderRequest built earlier. Position
 * and operation builders come in pairs, a compensation variant and a corrected variant, for the
 * same source position.
 */
using Lorvomex.Detal.Server.Domain.Warehouse.Repository;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Factories;

public interface ICorrectionRequestFactory
{
    BlockProductRequest BuildBlockProductRequest(int productId, int warehouseId);

    /// <summary>
    /// Takes raw numbering settings instead of a DocumentSerie, so the caller pulls out the series
    /// code, template, numeration type and the buffer and department flags itself.
    /// </summary>
    GenerateDocumentNumberRequest BuildGenerateDocumentNumberRequest(
        string userName,
        DateTime operationDate,
        string warehouseCode,
        string accountingPattern,
        string seriesCode,
        string numberTemplate,
        LorvomexEnums.DocumentSerieNumeration numerationType,
        bool isBuffer,
        int warehouseId,
        bool serieIsDepartment);

    /// <summary>
    /// Combines the user, the source document and its type with the target type, the series and the
    /// already generated number into one header request.
    /// </summary>
    CreateCorrectionHeaderRequest BuildCreateCorrectionHeaderRequest(
        int userId,
        string userName,
        DateTime operationDate,
        WarehouseDocumentForCorrectionDto sourceDocument,
        DocumentType sourceDocumentType,
        DocumentType correctionDocumentType,
        DocumentSerie correctionDocumentSerie,
        GeneratedDocumentNumber generatedDocumentNumber);

    /// <summary>
    /// The compensation and corrected variants share one signature; they differ only in whether the
    /// quantity and value passed are the source figures or the corrected ones.
    /// </summary>
    InsertCorrectionPositionRequest BuildCompensationPositionRequest(
        int correctionDocumentId,
        WarehouseDocumentForCorrectionDto sourceDocument,
        WarehouseDocumentPositionForCorrectionDto sourcePosition,
        DateTime operationDate,
        short positionType,
        decimal sourceQuantity,
        decimal sourceValue);

    InsertCorrectionPositionRequest BuildCorrectedPositionRequest(
        int correctionDocumentId,
        WarehouseDocumentForCorrectionDto sourceDocument,
        WarehouseDocumentPositionForCorrectionDto sourcePosition,
        DateTime operationDate,
        short positionType,
        decimal correctedQuantity,
        decimal correctedValue);

    InsertCorrectionOperationRequest BuildCompensationOperationRequest(
        WarehouseDocumentPositionForCorrectionDto sourcePosition,
        int transactionId,
        int ownerId,
        DateTime settlementDate,
        decimal quantity,
        decimal value);

    InsertCorrectionOperationRequest BuildCorrectedOperationRequest(
        WarehouseDocumentPositionForCorrectionDto sourcePosition,
        int transactionId,
        int ownerId,
        DateTime settlementDate,
        decimal quantity,
        decimal value);

    /// <summary>
    /// Warehouse relations carry a caller-chosen short flag, while BuildSaleRelationRequest has
    /// none, though both produce an InsertRelationRequest.
    /// </summary>
    InsertRelationRequest BuildWarehouseRelationRequest(
        int firstOperationId,
        int secondOperationId,
        decimal quantity,
        decimal value,
        DateTime date,
        short flag);

    InsertRelationRequest BuildSaleRelationRequest(
        int saleOperationId,
        int warehouseOperationId,
        decimal quantity,
        decimal value,
        DateTime date);

    UpdateWarehouseTransactionRequest BuildWarehouseTransactionRequest(
        WarehouseDocumentForCorrectionDto sourceDocument,
        DateTime settlementDate,
        decimal transactionValue,
        decimal settledValue,
        bool isSettled);

    UpdateSaleDocumentTransactionRequest BuildSaleDocumentTransactionUpdateRequest(
        WarehouseDocumentForCorrectionDto sourceDocument,
        int correctionPositionsCount,
        decimal sourceTransactionValue,
        bool isFullyReturned);

    /// <summary>
    /// Receives both the source and the corrected quantity and value, so one request can describe
    /// the change to the original operation; the sale variant below omits the settlement date and
    /// flag.
    /// </summary>
    UpdateOperationRequest BuildSourceWarehouseOperationRequest(
        WarehouseDocumentForCorrectionDto sourceDocument,
        WarehouseDocumentPositionForCorrectionDto sourcePosition,
        DateTime settlementDate,
        decimal sourceQuantity,
        decimal sourceValue,
        decimal correctedQuantity,
        decimal correctedValue,
        bool isSettled);

    UpdateOperationRequest BuildSourceSaleOperationRequest(
        WarehouseDocumentForCorrectionDto sourceDocument,
        WarehouseDocumentPositionForCorrectionDto sourcePosition,
        decimal sourceQuantity,
        decimal correctedQuantity,
        decimal correctedValue);

    InsertDeliveryAssignmentRequest BuildInsertDeliveryRequest(
        int correctionPositionId,
        int correctionDocumentId,
        int deliveryId,
        decimal quantity,
        decimal value);

    UpdateSaleDocumentSettlementRequest BuildSaleDocumentSettlementRequest(int saleDocumentId);

    /// <summary>
    /// Reuses the earlier CreateCorrectionHeaderRequest along with the header's id, the total
    /// correction value and the number, so that request must be kept until this step.
    /// </summary>
    UpdateCorrectionHeaderRequest BuildUpdateCorrectionHeaderRequest(
        int correctionDocumentId,
        CreateCorrectionHeaderRequest headerRequest,
        decimal correctionValue,
        GeneratedDocumentNumber documentNumber);

    WorkflowRequest BuildWorkflowRequest(int documentId, int userId);

    SetCorrectionFlagRequest BuildSetCorrectionFlagRequest(int sourceDocumentId, int correctionDocumentId);

    IssueCorrectionRequest BuildIssueCorrectionRequest(
        int correctionDocumentId,
        WarehouseDocumentForCorrectionDto sourceDocument,
        DocumentType correctionDocumentType,
        DocumentSerie correctionDocumentSerie,
        int userId,
        string userName,
        DateTime operationDate);

    RecalculateSaleCostRequest BuildRecalculateSaleCostRequest(
        int saleDocumentId,
        int warehouseDocumentId);

    /// <summary>
    /// Takes only a transaction id, unlike BuildRecalculateSaleCostRequest, which needs both the
    /// sale and the warehouse document ids.
    /// </summary>
    ProportionalSaleCostRequest BuildProportionalSaleCostRequest(int saleDocumentTransactionId);

    MarkWarehouseDocumentSettledRequest BuildMarkWarehouseDocumentSettledRequest(int warehouseDocumentId);
}
