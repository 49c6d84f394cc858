/*
 * Declares the asynchronous storage steps for a warehouse document correction, each taking one
 * request built by ICorrectionRequestFactory. Reading the source by IdDk and generating a number
 * come first, because the header request needs that number. The insert methods return int results,
 * while the rest only complete.
 */
namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

public interface IWarehouseDocumentCorrectionRepository
{
    Task<WarehouseDocumentForCorrectionDto> RetrieveWarehouseDocumentByIdDkAsync(int idDk);

    Task<GeneratedDocumentNumber> GenerateDocumentNumberAsync(GenerateDocumentNumberRequest request);

    /// <summary>
    /// Returns an int, matching the int correctionDocumentId that the position, header-update and
    /// issue builders expect.
    /// </summary>
    Task<int> InsertCorrectionHeaderAsync(CreateCorrectionHeaderRequest request);

    Task<int> InsertCorrectionPositionAsync(InsertCorrectionPositionRequest request);

    Task<int> InsertCorrectionOperationAsync(InsertCorrectionOperationRequest request);

    Task BlockProductAsync(BlockProductRequest request);

    Task InsertRelationAsync(InsertRelationRequest request);

    Task UpdateOperationAsync(UpdateOperationRequest request);

    Task UpdateTransactionAsync(UpdateWarehouseTransactionRequest request);

    Task UpdateSaleDocumentTransactionAsync(UpdateSaleDocumentTransactionRequest request);

    Task InsertDeliveryAssignmentAsync(InsertDeliveryAssignmentRequest request);

    Task UpdateSaleDocumentSettlementAsync(UpdateSaleDocumentSettlementRequest request);

    Task UpdateCorrectionHeaderAsync(UpdateCorrectionHeaderRequest request);

    Task ExecuteWorkflowAsync(WorkflowRequest request);

    /// <summary>
    /// The one method here that takes a bare id instead of a request object.
    /// </summary>
    Task CopyOwnFieldsForLinkedDocsAsync(int idTo);

    Task SetCorrectionFlagAsync(SetCorrectionFlagRequest request);

    Task IssueCorrectionAsync(IssueCorrectionRequest request);

    Task RecalculateSaleCostAsync(RecalculateSaleCostRequest request);

    Task AdjustCostsProportionallyAsync(ProportionalSaleCostRequest request);

    Task MarkWarehouseDocumentSettledAsync(MarkWarehouseDocumentSettledRequest request);
}
