/*
 * MediatR request for the document series of one document type, given as a plain int that the
 * constructor stores without checks in a get-only property.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Common.Queries
{
    public class RetrieveDocumentSeriesByDocumentTypeQuery : IRequest<IResult<RetrieveDocumentSeriesByDocumentTypeQueryResponse>>
    {
        public int DocumentType { get; }

        public RetrieveDocumentSeriesByDocumentTypeQuery(int documentType)
        {
            DocumentType = documentType;
        }
    }
}
