/*
 * Returns the full list of units of measurement from a parameterless stored procedure, wrapped in
 * a successful result.
 */
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.DataAccess.Repositories;
using MediatR;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;

public class RetrieveUnitsOfMeasurementQueryHandler : IRequestHandler<RetrieveUnitsOfMeasurementQuery, IResult<RetrieveUnitsOfMeasurementQueryResponse>>
{
    private readonly DapperRepository dapperRepository;

    public RetrieveUnitsOfMeasurementQueryHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<RetrieveUnitsOfMeasurementQueryResponse>> Handle(RetrieveUnitsOfMeasurementQuery request, CancellationToken cancellationToken)
    {
        // No filter or paging is applied, so every row the procedure returns reaches the response.
        // A database error is not caught here and propagates to whoever called Handle.
        var data = await dapperRepository.RetrieveListAsync<RetrieveUnitsOfMeasurementQueryResponse.UnitOfMeasure>("pos.RetrieveUnitsOfMeasurementQuery");
        return Result<RetrieveUnitsOfMeasurementQueryResponse>.Success(new RetrieveUnitsOfMeasurementQueryResponse(data));
    }
}
