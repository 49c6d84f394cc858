/*
 * MediatR request for the document types that match one DocumentCharacter value, with the enum
 * brought in through a static using.
 */
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;
using MediatR;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.Application.Features.Common.Queries
{
    public class RetrieveDocumentTypesByCharacterQuery : IRequest<IResult<RetrieveDocumentTypesByCharacterQueryResponse>>
    {
        /// <summary>
        /// The value is stored as given, without checks, including a number cast to the enum that
        /// names no member.
        /// </summary>
        public RetrieveDocumentTypesByCharacterQuery(DocumentCharacter documentCharacter)
        {
            DocumentCharacter = documentCharacter;
        }
        public DocumentCharacter DocumentCharacter { get; }

    }
}
