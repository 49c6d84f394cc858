/*
 * Returns the cash balance rows for one date at the caller's workstation. Handle looks up the
 * current workstation and fails with UNAUTHORIZED when none is recognized. It then runs
 * pos.RetrieveCashBalanceByDateAndWorkstation with the date and workstation id, and wraps the list
 * of CashBalance rows in a successful response.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Payments.Queries;
using Lorvomex.Detal.Server.Application.Features.Payments.Responses;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Payments.Queries;

public class RetrieveCashBalanceByDateQueryHandler : IRequestHandler<RetrieveCashBalanceByDateQuery, IResult<RetrieveCashBalanceByDateQueryResponse>>
{
    private readonly DapperRepository dapperRepository;
    private readonly ICurrentWorkstationService currentWorkstationService;

    public RetrieveCashBalanceByDateQueryHandler(DapperRepository dapperRepository, ICurrentWorkstationService currentWorkstationService)
    {
        this.dapperRepository = dapperRepository;
        this.currentWorkstationService = currentWorkstationService;
    }

    public async Task<IResult<RetrieveCashBalanceByDateQueryResponse>> Handle(RetrieveCashBalanceByDateQuery request, CancellationToken cancellationToken)
    {
        // The workstation id comes from the current workstation service rather than from the
        // query, so the balance is always scoped to the caller's own station.
        var workstation = this.currentWorkstationService.Workstation();
        if (workstation == null)
        {
            return Result<RetrieveCashBalanceByDateQueryResponse>.Fail("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);
        }

        // SqlDbType.Date carries only the calendar date, so a time of day in request.Date does not
        // narrow the rows returned.
        var parameters = new List<SqlParameter>()
            .AddParameter("@Date", SqlDbType.Date, request.Date)
            .AddParameter("@Workstation", SqlDbType.Int, workstation.Id)
            ;
        // The list from the procedure goes straight into the response, so a date with no rows
        // still succeeds, with an empty or null list depending on the repository.
        return Result<RetrieveCashBalanceByDateQueryResponse>.Success(new RetrieveCashBalanceByDateQueryResponse(
            await this.dapperRepository.RetrieveListAsync<RetrieveCashBalanceByDateQueryResponse.CashBalance>("pos.RetrieveCashBalanceByDateAndWorkstation", parameters)
            ));
    }

}
