/*
 * MediatR query carrying one timestamp. The constructor argument is stored unchanged as AfterUtc,
 * so callers must supply a UTC value themselves.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Products.Queries;

public class RetrieveChangedProductsQuery(DateTime after) : IRequest<IResult<RetrieveChangedProductsQueryResponse>>
{
    public DateTime AfterUtc { get; } = after;
}
