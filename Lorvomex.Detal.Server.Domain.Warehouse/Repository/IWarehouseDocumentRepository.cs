/*
 * Declares asynchronous reads and updates for warehouse documents tied to sale documents.
 * Documents are addressed by IdDk or IdMg, sometimes together with a user or warehouse id.
 * Documents come back as XmlWarehouseDocument, and UpdateWarehouseDocumentXml returns an
 * XDocument.
 */
using System.Xml.Linq;
using Lorvomex.Detal.Server.Domain.Warehouse.Data;
using Lorvomex.Detal.Server.Domain.Warehouse.Metadata;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

public interface IWarehouseDocumentRepository
{
    Task<XmlWarehouseDocument> RetrieveWarehouseDocumentByIdDkAsync(int idDk, int userId);

    Task<XmlWarehouseDocument> RetrieveWarehouseDocumentByIdMgAsync(int idMg, int userId);

    /// <summary>
    /// Returns a list for a whole sale document in one warehouse, while RetrieveStockForSale
    /// returns the stock of a single product.
    /// </summary>
    Task<List<SaleDocumentStockForSaleDto>> RetrieveStocksForSaleDocument(
        int idDk,
        int warehouse);

    Task<ProductStockForSaleDto> RetrieveStockForSale(int product, int warehouse);

    Task<int> AddRelatedWarehouseDocumentForSaleDocument(int idDK, int userId, int warehouse);

    Task<bool> CheckIfGenerateWarehouseDocumentForSaleDocument(int idDk);

    Task IssueFromSaleDocumentAsync(int idDk);

    Task<XDocument> UpdateWarehouseDocumentXml(XmlWarehouseDocument document);

    Task IssueAsync(int idMg);

    Task RepairWarehouseDocumentBufferValues(int idDk);

    Task UpdateWarehouseDocumentOwnFieldByIdDk(int idDk);
}
