/*
 * Answers the sale-price-type query by reading rows from pos.RetrieveAllSalePriceTypes, turning
 * each row into a SalePriceType response item, and returning them wrapped in a success result.
 */
using MediatR;

using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Domain.Common.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries;

public class RetrieveAllSalePriceTypesQueryHandler : IRequestHandler<RetrieveAllSalePriceTypesQuery, IResult<RetrieveAllSalePriceTypesQueryResponse>>
{
    private readonly DapperRepository dapperRepository;

    public RetrieveAllSalePriceTypesQueryHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<RetrieveAllSalePriceTypesQueryResponse>> Handle(RetrieveAllSalePriceTypesQuery request, CancellationToken cancellationToken)
    {
        var result = await this.dapperRepository.RetrieveListAsync<RetrieveAllSalePriceTypesQueryDto>("pos.RetrieveAllSalePriceTypes");
        // The row list is used here without a null check, so a null list makes Select throw
        // ArgumentNullException. The numeric id is cast straight to the enum, and C# does not
        // check that cast, so an id with no matching member passes through as a bare number. A
        // blank or whitespace-only name falls back to the code: Name "  " with Code "RET" gives
        // "RET".
        var response = new RetrieveAllSalePriceTypesQueryResponse(result.Select(x => new RetrieveAllSalePriceTypesQueryResponse.SalePriceType
        {
            Id = (Shared.WellKnown.LorvomexEnums.SalePriceType)x.Id,
            Kind = x.PriceKind,
            Active = x.Active,
            Name = string.IsNullOrWhiteSpace(x.Name) ? x.Code : x.Name
        }).ToList());

        return Result<RetrieveAllSalePriceTypesQueryResponse>.Success(response);
    }
}
