/*
 * Positional record query that looks up one contractor by card number and is answered with
 * IResult<ContractorResponse>.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Contractors.Queries;

public record  RetrieveContractorByClientCardQuery(string CardNumber)
	: IRequest<IResult<ContractorResponse>>;
