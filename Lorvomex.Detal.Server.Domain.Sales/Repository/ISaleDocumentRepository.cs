/*
 * Repository contract for sale documents. It reads a document back as XmlSaleDocument, adds
 * documents to a buffer as XML, issues documents and corrections, and copies own fields. It also
 * looks up contractors, products and correction verification info.
 */
using Lorvomex.Detal.Server.Domain.Sales.Business;
using Lorvomex.Detal.Server.Domain.Sales.Business.Values;
using Lorvomex.Detal.Server.Domain.Sales.Metadata;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;
using System.Threading;

namespace Lorvomex.Detal.Server.Domain.Sales.Repository
{
    public interface ISaleDocumentRepository
    {
        Task<XmlSaleDocument> RetrieveSaleDocumentFromXML(int saleDocumentId, int userId, CancellationToken cancellationToken);
        Task<System.Xml.Linq.XDocument> AddDocumentToBufferAsync(XmlSaleDocument document);
        Task AddDrDocumentAsync(int id);
        /// <summary>
        /// The isReceipt flag tells the implementation which kind of document the id refers to;
        /// IssueCorrectionAsync takes the same flag.
        /// </summary>
        Task IssueAsync(int id, bool isReceipt);
        Task IssueCorrectionAsync(int id, bool isReceipt);
        Task CopyOwnFieldsForLinkedDocsAsync(int idTo);
        Task<SaleContractor> RetrieveContractorAsync(int contractorId);
        Task<SaleProduct> RetrieveProductAsync(int productId, SalePriceType priceType);
        Task<Data.RetrieveVerificationInfoForSaleDocumentCorrectionDto> RetrieveVerificationInfoForSaleDocumentCorrection(int saleDocumentId);
        Task UpdateSaleDocumentCardNumberOwnField(int idDk, string cardNumber);
    }
}
