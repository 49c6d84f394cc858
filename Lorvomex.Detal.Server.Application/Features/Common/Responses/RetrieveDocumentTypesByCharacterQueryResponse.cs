/*
 * Returns the document types that match a document character, as a list that is never null. Each
 * DocumentType implements IHasId and has the same fields as DocumentTypeModel in the single-type
 * response. The differences are that Character is typed as the LorvomexEnums.DocumentCharacter
 * enum and that SettlementTerm is added.
 */
using Lorvomex.Detal.Server.Shared.Interfaces;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Collections.Generic;

namespace Lorvomex.Detal.Server.Application.Features.Common.Responses;
public class RetrieveDocumentTypesByCharacterQueryResponse
{
    public IReadOnlyList<DocumentType> DocumentTypes { get; }
    public RetrieveDocumentTypesByCharacterQueryResponse(IReadOnlyList<DocumentType> documentTypes)
    {
        DocumentTypes = documentTypes ?? [];
    }
    public class DocumentType : IHasId
    {
        public int Id { get; init; }
        public string Code { get; init; }
        public string Name { get; init; }
        public LorvomexEnums.DocumentCharacter Character { get; init; }
        public int? CorrectionTypeId { get; init; }
        public int? CorrectionSerieId { get; init; }
        public int? RelatedTypeId { get; init; }
        public int? RelatedSerieId { get; init; }
        public int? VatRegistry { get; init; }
        public bool Active { get; init; }
        public bool IsZeroVatRate { get; init; }
        public int JPKDocumentKind { get; init; }
        public int SettlementTerm { get; init; }
        public string JPK_V7Attributes { get; init; }
        public string AccountingPattern { get; init; }
        /// <summary>
        /// Displays as "[code] name", for example "[FV] Invoice".
        /// </summary>
        public override string ToString() => '[' + Code + "] " + Name;
    }
}
