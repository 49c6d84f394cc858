/*
 * Declares asynchronous warehouse operations on origin documents. GenerateWzToBuffer and
 * IssueStandalone return a FilledOriginDocument, the input that
 * IMetadataWarehouseDocumentFactory.Publish takes.
 */
using Lorvomex.Detal.Server.Domain.Warehouse.Business.Values;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Ports;

public interface IWarehouseDocumentStorage
{
    Task<FilledOriginDocument> GenerateWzToBuffer(OriginDocument saleDocument);

    Task GenerateWzForSaleDocument(int idDK, int userId);

    Task VerifyStockForSale(OriginDocument document);

    Task<FilledOriginDocument> IssueStandalone(OriginDocument document);
}
