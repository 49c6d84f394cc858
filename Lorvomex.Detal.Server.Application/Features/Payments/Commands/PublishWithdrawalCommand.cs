/*
 * Mutable MediatR command to post a withdrawal; PublishWithdrawalCommandValidator requires Value
 * above zero and a defined PaymentType, while Description is left unchecked.
 */
using MediatR;

using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Payments.Commands;

public class PublishWithdrawalCommand : IRequest<IResult>
{
    public decimal Value { get; set; }
    public string Description { get; set; }
    public AppEnums.PaymentType PaymentType { get; set; }
}
