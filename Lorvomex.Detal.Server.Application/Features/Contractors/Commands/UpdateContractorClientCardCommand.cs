/*
 * MediatR command that assigns a card number to the contractor with the given id. Its result is a
 * plain IResult with no payload.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Contractors.Commands;

public class UpdateContractorClientCardCommand
	: IRequest<IResult>
{
	public UpdateContractorClientCardCommand(int ContractorId, string CardNumber)
	{
		this.ContractorId = ContractorId;
		this.CardNumber = CardNumber;
	}

	public int ContractorId { get; }
	public string CardNumber { get; }
}
