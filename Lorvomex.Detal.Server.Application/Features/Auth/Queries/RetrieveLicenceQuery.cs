/*
 * Parameterless MediatR query returning limit, expiry, demo flag, Nip and key in
 * RetrieveLicenceQueryResponse.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Auth.Queries
{
    public class RetrieveLicenceQuery : IRequest<IResult<RetrieveLicenceQueryResponse>>
    {
    }
}
