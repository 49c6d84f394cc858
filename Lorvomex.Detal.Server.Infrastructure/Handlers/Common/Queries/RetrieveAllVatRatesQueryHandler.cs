/*
 * Answers the VAT-rate query by reading rows from pos.RetrieveAllVatRatesQuery through the Dapper
 * repository. It copies the Id, Code, Name and Value of each row into a VatRate response item and
 * returns the list in a success result.
 */
using MediatR;

using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Domain.Common.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries;
public class RetrieveAllVatRatesQueryHandler : IRequestHandler<RetrieveAllVatRatesQuery, IResult<RetrieveAllVatRatesQueryReponse>>
{
    private readonly DapperRepository dapperRepository;

    public RetrieveAllVatRatesQueryHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<RetrieveAllVatRatesQueryReponse>> Handle(RetrieveAllVatRatesQuery request, CancellationToken cancellationToken)
    {
        var resultDto = await this.dapperRepository.RetrieveListAsync<RetrieveAllVatRatesQueryDto>("pos.RetrieveAllVatRatesQuery");

        // Because Select is null-conditional, a null row list gives a response with a null list
        // rather than an empty one. Value is copied unchanged, with no rounding or scaling.
        var result = new RetrieveAllVatRatesQueryReponse(resultDto?.Select(vatRate => new RetrieveAllVatRatesQueryReponse.VatRate
        {
            Id = vatRate.Id,
            Code = vatRate.Code,
            Name = vatRate.Name,
            Value = vatRate.Value,
        }).ToList());

        return Result<RetrieveAllVatRatesQueryReponse>.Success(result);
    }
}
