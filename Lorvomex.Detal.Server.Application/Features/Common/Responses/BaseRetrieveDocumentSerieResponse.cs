/*
 * Carries back the document series found for a document type as a read-only list of DocumentSerie
 * items, each of which exposes its id through IHasId.
 */
using Lorvomex.Detal.Server.Shared.Interfaces;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Collections.Generic;

namespace Lorvomex.Detal.Server.Application.Features.Common.Responses;
public class RetrieveDocumentSeriesByDocumentTypeQueryResponse
{
    public IReadOnlyList<DocumentSerie> DocumentSeries { get; }
    public RetrieveDocumentSeriesByDocumentTypeQueryResponse(IReadOnlyList<DocumentSerie> documentSeries)
    {
        // A null list is replaced by an empty one, so DocumentSeries is never null.
        DocumentSeries = documentSeries ?? [];
    }
    public class DocumentSerie : IHasId
    {
        public int Id { get; init; }
        public string Code { get; init; }
        public bool IsDepartment { get; init; }
        public LorvomexEnums.DocumentSerieNumeration Numeration { get; init; }
        public string Template { get; init; }
        /// <summary>
        /// The display text is the bare code, with no name added.
        /// </summary>
        public override string ToString() => Code;
    }
}
