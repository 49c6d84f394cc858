/*
 * A MediatR request for the payment forms of one payment registry. The registry id comes in
 * through the primary constructor and is exposed through a get-only property.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Common.Queries;
public class RetrieveAllPaymentFormsByPaymentRegistryQuery(int paymentRegistryId) : IRequest<IResult<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse>>
{
    public int PaymentRegistryId { get; } = paymentRegistryId;
}
