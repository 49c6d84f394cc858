/*
 * A MediatR request that carries one additional payment method id into its handler and gets back a
 * plain IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Common.Queries;
public class CheckAdditionalPaymentConfigurationQuery(int AdditionalPaymentMethodId) : IRequest<IResult>
{
    public int AdditionalPaymentMethodId { get; } = AdditionalPaymentMethodId;
}
