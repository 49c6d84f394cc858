/*
 * Returns a single document type. Instead of an empty list, this constructor substitutes a new
 * DocumentTypeModel when given null. DocumentType is therefore never null, but it may hold only
 * defaults: Id 0, null strings, null optional ids and false flags.
 */
using Lorvomex.Detal.Server.Shared.Interfaces;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Common.Responses;
public class RetrieveDocumentTypeQueryResponse
{
    public DocumentTypeModel DocumentType { get; }
    public RetrieveDocumentTypeQueryResponse(DocumentTypeModel documentType)
    {
        DocumentType = documentType ?? new ();
    }

    public class DocumentTypeModel
    {
        public int Id { get; init; }
        public string Code { get; init; }
        public string Name { get; init; }
        /// <summary>
        /// Character is a raw int here, whereas the by-character response types it as
        /// LorvomexEnums.DocumentCharacter.
        /// </summary>
        public int Character { get; init; }
        public int? CorrectionTypeId { get; init; }
        public int? CorrectionSerieId { get; init;}
        public int? RelatedTypeId { get; init; }
        public int? RelatedSerieId { get; init;}
        public int? VatRegistry { get; init; }
        public bool Active { get; init; }
        public bool IsZeroVatRate { get; init; }
        public int JPKDocumentKind { get; init; }
        public string JPK_V7Attributes { get; init; }
        public string AccountingPattern { get; init; }
    }
}
