/*
 * Parameterless MediatR query for every company, answered with a result wrapping
 * RetrieveAllCompaniesQueryReponse.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Common.Application.Features.Companies.Responses;

namespace Lorvomex.Detal.Common.Application.Features.Companies.Queries
{
    public class RetrieveAllCompaniesQuery : IRequest<IResult<RetrieveAllCompaniesQueryReponse>>
    {
    }
}
