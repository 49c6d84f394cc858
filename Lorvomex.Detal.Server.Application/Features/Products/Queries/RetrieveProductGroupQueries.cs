/*
 * Two MediatR queries for one product group by identifier. They differ only in type, so each can
 * be dispatched to its own handler, while both reply with the same
 * RetrieveProductGroupByIdQueryResponse.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Products.Queries;

public class RetrieveProductGroupByIdWithLowQualityPhotoQuery(int id) : IRequest<IResult<RetrieveProductGroupByIdQueryResponse>>
{
    public int Id { get; } = id;
}

public class RetrieveProductGroupByIdWithMediumQualityPhotoQuery
    (int id) : IRequest<IResult<RetrieveProductGroupByIdQueryResponse>>
{
    public int Id { get; } = id;
}
