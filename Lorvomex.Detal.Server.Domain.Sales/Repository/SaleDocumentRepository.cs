/*
 * Reads and writes sale documents and related data by calling SQL Server stored procedures through
 * a DapperRepository, with each method building its own SqlParameter list. A document is read as
 * XML, cleaned by NormalizeXmlForDeserialization and turned into an XmlSaleDocument. Going the
 * other way, an XmlSaleDocument is serialized to a string and passed as an xml parameter. The
 * remaining methods pass ids and flags to single procedures for issuing, corrections, linked-field
 * copying and card numbers, and for looking up products, contractors and correction checks.
 */
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.DataAccess.Utility;
using Lorvomex.Detal.Server.Domain.Sales.Business.Values;
using Lorvomex.Detal.Server.Domain.Sales.Data;
using Lorvomex.Detal.Server.Domain.Sales.Metadata;
using Lorvomex.Detal.Server.Shared.Utilty;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Linq;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;


namespace Lorvomex.Detal.Server.Domain.Sales.Repository
{
    public class SaleDocumentRepository : ISaleDocumentRepository
    {
        private readonly DapperRepository dapperRepository;
        public SaleDocumentRepository(DapperRepository dapperRepository)
        {
            this.dapperRepository = dapperRepository;
        }
        /// <summary>
        /// Read path: the procedure returns the document XML, a blank ReceiptNumber is stripped,
        /// then XMLSerialzerHelper maps the XDocument onto XmlSaleDocument, whose root must be
        /// SaleDocument.
        /// </summary>
        public async Task<XmlSaleDocument> RetrieveSaleDocumentFromXML(int saleDocumentId, int userId,
       CancellationToken cancellationToken)
        {
            // The module code is the fixed string HMF here and in AddDocumentToBufferAsync, and
            // @removeInvalidXMLCharacters is always 0.
            var parameters = new List<SqlParameter>()
        .AddParameter("@docId", SqlDbType.Int, saleDocumentId)
        .AddParameter("@userId", SqlDbType.Int, userId)
        .AddParameter("@moduleCode", SqlDbType.NVarChar, "HMF")
        .AddParameter("@removeInvalidXMLCharacters", SqlDbType.Bit, 0);

            var xml = await dapperRepository.ExecuteProcedureAsync<XDocument>("[HM].[ReadSaleDocumentAsXML]", parameters);

            // Must run before deserialization, because an empty ReceiptNumber element cannot be
            // read into the int? FiscalNumber and would make deserialization fail.
            NormalizeXmlForDeserialization(xml);

            return XMLSerialzerHelper.DeserializeFromXDocument<XmlSaleDocument>(xml);
        }
        /// <summary>
        /// Serializes the whole document to an XML string, converts it for the SqlDbType.Xml
        /// parameter, and uses IssuerId as the acting user; the procedure's XML result is returned
        /// to the caller as an XDocument.
        /// </summary>
        public async Task<XDocument> AddDocumentToBufferAsync(XmlSaleDocument document)
        {
            var parameters = new List<SqlParameter>()
            .AddParameter("@docData", SqlDbType.Xml, ConvertToSqlXml.Convert(StringXmlSerializer.Serialize<XmlSaleDocument>(document)))
            .AddParameter("@userId", SqlDbType.Int, document.IssuerId)
            .AddParameter("@moduleCode", SqlDbType.NVarChar, "HMF");

            return await dapperRepository.ExecuteProcedureAsync<XDocument>("[HM].[UpdateSaleDocumentFromXML]", parameters);
        }
        /// <summary>
        /// Returns the procedure task without awaiting it, so a database error surfaces only when
        /// the caller awaits; IssueCorrectionAsync works the same way against the correction
        /// procedure.
        /// </summary>
        public Task IssueAsync(int id, bool isReceipt)
        {

            var parameters = new List<SqlParameter>()
          .AddParameter("@idDk", SqlDbType.Int, id)
           .AddParameter("@IsReceipt", SqlDbType.Bit, isReceipt);
            return dapperRepository.ExecuteProcedureAsync("[pos].[IssueSaleDocument]", parameters);
        }

        public Task IssueCorrectionAsync(int id, bool isReceipt)
        {
            var parameters = new List<SqlParameter>()
          .AddParameter("@idDk", SqlDbType.Int, id)
           .AddParameter("@IsReceipt", SqlDbType.Bit, isReceipt);

            return dapperRepository.ExecuteProcedureAsync("[pos].[IssueSaleDocumentCorrection]", parameters);
        }
        /// <summary>
        /// Only the target id varies; the linked source id is fixed at 0 and both document-kind
        /// flags at false.
        /// </summary>
        public Task CopyOwnFieldsForLinkedDocsAsync(int idTo)

        {
            var parameters = new List<SqlParameter>()
          .AddParameter("@id_to", SqlDbType.Int, idTo)
            .AddParameter("@id_from_linked", SqlDbType.Int, 0)
            .AddParameter("@is_warehouse_doc", SqlDbType.Bit, 0)
            .AddParameter("@is_order_doc", SqlDbType.Bit, 0);

            return dapperRepository.ExecuteProcedureAsync("[HM].[CopyOwnFieldsForLinkedDocs]", parameters);
        }

        public Task AddDrDocumentAsync(int id)
        {
            var parameters = new List<SqlParameter>()
         .AddParameter("@idDk", SqlDbType.Int, id);

            return dapperRepository.ExecuteProcedureAsync("[pos].[AddDrDocuments]", parameters);
        }

        /// <summary>
        /// The enum priceType is passed by its numeric value under an Int parameter.
        /// </summary>
        public Task<SaleProduct> RetrieveProductAsync(int productId, SalePriceType priceType)
        {
            var parameters = new List<SqlParameter>()
           .AddParameter("@ProductId", SqlDbType.Int, productId)
           .AddParameter("@SalePriceType", SqlDbType.Int, priceType);

            return dapperRepository.RetrieveAsync<SaleProduct>("pos.RetrieveSaleProduct", parameters);
        }
        public Task<SaleContractor> RetrieveContractorAsync(int contractorId)
        {
            var parameters = new List<SqlParameter>()
          .AddParameter("@ContractorId", SqlDbType.Int, contractorId);

            return dapperRepository.RetrieveAsync<SaleContractor>("pos.RetrieveSaleContractor", parameters);
        }
        /// <summary>
        /// Edits the document in place. It looks only at a ReceiptNumber element directly under the
        /// root and removes it when its text is empty or whitespace, and it does nothing when the
        /// root or that element is missing.
        /// </summary>
        private static void NormalizeXmlForDeserialization(XDocument xDocument)
        {
            XElement? receiptNumberElement = xDocument.Root?.Element("ReceiptNumber");
            if (receiptNumberElement != null && string.IsNullOrWhiteSpace(receiptNumberElement.Value))
            {
                receiptNumberElement.Remove();
            }
        }

        public async Task<RetrieveVerificationInfoForSaleDocumentCorrectionDto> RetrieveVerificationInfoForSaleDocumentCorrection(int saleDocumentId)
        {
            var parameters = new List<SqlParameter>()
            .AddParameter("@SaleDocumentId", SqlDbType.Int, saleDocumentId);


            var dto = await dapperRepository.RetrieveAsync<RetrieveVerificationInfoForSaleDocumentCorrectionDto>("pos.RetrieveVerificationInfoForSaleDocumentCorrectionDto",
                parameters);

            return dto;
        }

        /// <summary>
        /// Writes the card number for document idDk through its own procedure and completes once
        /// that call has finished.
        /// </summary>
        public async Task UpdateSaleDocumentCardNumberOwnField(int idDk, string cardNumber)
        {
            var parameters = new List<SqlParameter>()
                .AddParameter("@idDk", SqlDbType.Int, idDk)
                .AddParameter("@cardNumber", SqlDbType.NVarChar, cardNumber);


            await dapperRepository.ExecuteProcedureAsync("[pos].[UpdateSaleDocumentCardNumberOwnField]", parameters);
        }
    }

}
