/*
 * MediatR query that identifies one attachment of one product by two independent integer
 * identifiers. It replies with an IResult of RetrieveProductAttachmentsByIdQueryResponse.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Products.Queries;

public class RetrieveProductAttachmentsByIdQuery(int productId, int attachmentId) : IRequest<IResult<RetrieveProductAttachmentsByIdQueryResponse>>
{
    public int ProductId { get; } = productId;
    
    public int AttachmentId { get; } = attachmentId;
}
