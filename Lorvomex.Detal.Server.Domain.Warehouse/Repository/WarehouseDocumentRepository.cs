/*
 * Exposes SQL Server stored procedures as async methods for reading stock, creating and issuing
 * warehouse documents linked to sale documents, and reading or rewriting those documents as XML.
 * Each method builds a SqlParameter list through the AddParameter extension and passes it, with a
 * procedure name, to the injected DapperRepository. The class keeps no state beyond that
 * repository. The read methods deserialize the returned XML into XmlWarehouseDocument, and the
 * update method serializes that same type back into an XML parameter, so documents round-trip
 * through one shape. Nothing here enforces an order of calls, so callers must sequence them.
 */
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.DataAccess.Utility;
using Lorvomex.Detal.Server.Domain.Warehouse.Data;
using Lorvomex.Detal.Server.Domain.Warehouse.Metadata;
using Lorvomex.Detal.Server.Shared.Utilty;
using System.Data.SqlClient;
using System.Xml.Linq;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

public class WarehouseDocumentRepository : IWarehouseDocumentRepository
{
    private const int FROM_SALE_ORDER = 11221;
    private const int FROM_SALE_DOCUMENT = 11218;
    /// <summary>
    /// The only state this class holds; every method hands its procedure call to it.
    /// </summary>
    private readonly DapperRepository dapperRepository;

    public WarehouseDocumentRepository(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    /// <summary>
    /// Uses RetrieveListAsync, so the whole result set comes back as a list, unlike the
    /// single-result ExecuteProcedureAsync&lt;T&gt; calls below.
    /// </summary>
    public Task<List<SaleDocumentStockForSaleDto>> RetrieveStocksForSaleDocument(int idDk, int warehouse)
    {
        var @params = new List<SqlParameter>()
            .AddParameter("@idDk", System.Data.SqlDbType.Int, idDk)
            .AddParameter("@warehouse", System.Data.SqlDbType.Int, warehouse);
        return dapperRepository.RetrieveListAsync<SaleDocumentStockForSaleDto>("pos.RetrieveStocksToGenerateWarehouseDocument", @params);
    }

    public Task<ProductStockForSaleDto> RetrieveStockForSale(int product, int warehouse)
    {
        var @params = new List<SqlParameter>()
            .AddParameter("@product", System.Data.SqlDbType.Int, product)
            .AddParameter("@warehouse", System.Data.SqlDbType.Int, warehouse);
        return dapperRepository.ExecuteProcedureAsync<ProductStockForSaleDto>("pos.RetrieveStockForSaleByProductAndWarehouse", @params);
    }

    /// <summary>
    /// The procedure's single result is mapped directly to bool.
    /// </summary>
    public Task<bool> CheckIfGenerateWarehouseDocumentForSaleDocument(int idDk)
    {
        var @params = new List<SqlParameter>()
            .AddParameter("@idDK", System.Data.SqlDbType.Int, idDk);
        return dapperRepository.ExecuteProcedureAsync<bool>("pos.CheckProductsToGenerateWarehouseDocument", @params);
    }

    /// <summary>
    /// Only the document, user and warehouse vary between calls. The two SmallInt options are
    /// always 0 and the part selector is always FROM_SALE_DOCUMENT. The int returned is the
    /// procedure's single result.
    /// </summary>
    public Task<int> AddRelatedWarehouseDocumentForSaleDocument(int idDK, int userId, int warehouse)
    {
        var @params = new List<SqlParameter>()
            .AddParameter("@idDK", System.Data.SqlDbType.Int, idDK)
            .AddParameter("@idUser", System.Data.SqlDbType.Int, userId)
            .AddParameter("@polaczpozycje", System.Data.SqlDbType.SmallInt, 0)
            .AddParameter("@automatycznie", System.Data.SqlDbType.SmallInt, 0)
            .AddParameter("@wybranaCzesc", System.Data.SqlDbType.SmallInt, FROM_SALE_DOCUMENT)
            .AddParameter("@wybranyMagazyn", System.Data.SqlDbType.Int, warehouse);

        return dapperRepository.ExecuteProcedureAsync<int>("[pos].[hm_DK_UtworzDokumentMagazynowy]", @params);
    }

    /// <summary>
    /// Addressed by sale document id, whereas IssueAsync takes a warehouse document id; neither
    /// returns a value.
    /// </summary>
    public Task IssueFromSaleDocumentAsync(int idDk)
    {
        var @params = new List<SqlParameter>()
            .AddParameter("@idDk", System.Data.SqlDbType.Int, idDk);

        return dapperRepository.ExecuteProcedureAsync("[pos].[IssueWarehouseDocument]", @params);
    }

    public Task IssueAsync(int idMg)
    {
        var @params = new List<SqlParameter>()
            .AddParameter("@idMg", System.Data.SqlDbType.Int, idMg);

        return dapperRepository.ExecuteProcedureAsync("[pos].[IssueWarehouseDocumentByIdMg]", @params);
    }

    /// <summary>
    /// Takes two round trips: the first looks up the warehouse document id for the sale document,
    /// and the second reads that id with the same arguments RetrieveWarehouseDocumentByIdMgAsync
    /// uses. The two methods differ only in how they obtain the id.
    /// </summary>
    public async Task<XmlWarehouseDocument> RetrieveWarehouseDocumentByIdDkAsync(int idDk, int userId)
    {
        var resultIdMagDok = await dapperRepository.ExecuteProcedureAsync<int>("[pos].[RetrieveWarehouseDocumentId]",
            new List<SqlParameter>()
                .AddParameter("@idDk", System.Data.SqlDbType.Int, idDk));

        var @params = new List<SqlParameter>()
            .AddParameter("@docId", System.Data.SqlDbType.Int, resultIdMagDok)
            .AddParameter("@userId", System.Data.SqlDbType.Int, userId)
            .AddParameter("@moduleCode", System.Data.SqlDbType.NVarChar, "HMF")
            .AddParameter("@removeInvalidXMLCharacters", System.Data.SqlDbType.Bit, 0);

        // The procedure's XML result is mapped to XDocument and then deserialized into
        // XmlWarehouseDocument.
        var result = await dapperRepository.ExecuteProcedureAsync<XDocument>("[HM].[ReadInventoryDocumentAsXML]", @params);

        return XMLSerialzerHelper.DeserializeFromXDocument<XmlWarehouseDocument>(result);
    }

    public async Task<XmlWarehouseDocument> RetrieveWarehouseDocumentByIdMgAsync(int idMg, int userId)
    {
        var @params = new List<SqlParameter>()
            .AddParameter("@docId", System.Data.SqlDbType.Int, idMg)
            .AddParameter("@userId", System.Data.SqlDbType.Int, userId)
            .AddParameter("@moduleCode", System.Data.SqlDbType.NVarChar, "HMF")
            .AddParameter("@removeInvalidXMLCharacters", System.Data.SqlDbType.Bit, 0);

        var result = await dapperRepository.ExecuteProcedureAsync<XDocument>("[HM].[ReadInventoryDocumentAsXML]", @params);

        return XMLSerialzerHelper.DeserializeFromXDocument<XmlWarehouseDocument>(result);
    }

    /// <summary>
    /// Serializes the document to a string and converts it into an SQL xml value. The acting user
    /// sent is the document's own IssuerId, not a separate argument. Returns the XDocument the
    /// procedure yields.
    /// </summary>
    public Task<XDocument> UpdateWarehouseDocumentXml(XmlWarehouseDocument document)
    {
        var @params = new List<SqlParameter>()
            .AddParameter("@docData", System.Data.SqlDbType.Xml, ConvertToSqlXml.Convert(StringXmlSerializer.Serialize(document)))
            .AddParameter("@userId", System.Data.SqlDbType.Int, document.IssuerId)
            .AddParameter("@moduleCode", System.Data.SqlDbType.NVarChar, "HMF");

        return this.dapperRepository.ExecuteProcedureAsync<XDocument>("[HM].[UpdateInventoryDocumentFromXML]", @params);
    }

    /// <summary>
    /// Passes only the sale document id and returns no result.
    /// </summary>
    public Task RepairWarehouseDocumentBufferValues(int idDk)
    {
        var @params = new List<SqlParameter>()
            .AddParameter("@idDk", System.Data.SqlDbType.Int, idDk);

        return this.dapperRepository.ExecuteProcedureAsync("[pos].[RepairWarehouseDocumentBuffer]", @params);
    }

    /// <summary>
    /// Passes only the sale document id and returns no result.
    /// </summary>
    public Task UpdateWarehouseDocumentOwnFieldByIdDk(int idDk)
    {
        var @params = new List<SqlParameter>()
            .AddParameter("@idDk", System.Data.SqlDbType.Int, idDk);

        return this.dapperRepository.ExecuteProcedureAsync("[pos].[UpdateWarehouseDocumentOwnFieldByIdDk]", @params);
    }
}
