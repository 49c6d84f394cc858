/*
 * Answers the payment-registry query by reading rows from the
 * pos.RetrieveAllPaymentRegistriesQuery stored routine through the injected Dapper repository. It
 * copies each row into a PaymentRegistry response record and returns the response wrapped in a
 * success result.
 */
using MediatR;

using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Domain.Common.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries;
public class RetrieveAllPaymentsRegistriesQueryHandler : IRequestHandler<RetrieveAllPaymentRegistriesQuery, IResult<RetrieveAllPaymentRegistriesQueryReponse>>
{
    private readonly DapperRepository dapperRepository;

    public RetrieveAllPaymentsRegistriesQueryHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<RetrieveAllPaymentRegistriesQueryReponse>> Handle(RetrieveAllPaymentRegistriesQuery request, CancellationToken cancellationToken)
    {
        var resultDto = await this.dapperRepository.RetrieveListAsync<RetrieveAllPaymentRegistriesQueryDto>("pos.RetrieveAllPaymentRegistriesQuery");

        // Because Select is null-conditional, a null row list from the repository gives a response
        // holding a null list, not an empty one. The fields are passed by position, so their order
        // must match the PaymentRegistry constructor.
        var result = new RetrieveAllPaymentRegistriesQueryReponse(resultDto?
            .Select(x => new RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry(x.Id, x.Code, x.Name, x.DefaultPaymentFormId, x.IsActive, x.Type)).ToList());

        return Result<RetrieveAllPaymentRegistriesQueryReponse>.Success(result);
    }
}
