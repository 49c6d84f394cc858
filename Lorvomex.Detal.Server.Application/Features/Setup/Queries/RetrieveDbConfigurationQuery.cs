/*
 * Parameterless MediatR query answered by an IResult wrapping a
 * RetrieveDbConfigurationQueryResponse.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Setup.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Setup.Queries;

public class RetrieveDbConfigurationQuery : IRequest<IResult<RetrieveDbConfigurationQueryResponse>>
{
}
