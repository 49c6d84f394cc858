/*
 * Parameterless MediatR query for product groups. Its response type,
 * RetrieveAllProductGroupsWithoutPhotoQueryResponse, is separate from the one used by
 * RetrieveAllProductGroupsQuery.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Products.Queries;

public class RetrieveAllProductGroupsWithoutPhotoQuery : IRequest<IResult<RetrieveAllProductGroupsWithoutPhotoQueryResponse>>;
