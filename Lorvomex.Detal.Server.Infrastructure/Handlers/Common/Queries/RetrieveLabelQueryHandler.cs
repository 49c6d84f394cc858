/*
 * Fetches one label definition by id through pos.Labels_Retrieve and returns its type, name,
 * resolution, size and ZPL code as a successful result.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data.SqlClient;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries;

internal class RetrieveLabelQueryHandler : IRequestHandler<RetrieveLabelQuery, IResult<RetrieveLabelQuery.Response>>
{
    private readonly DapperRepository dapperRepository;

    public RetrieveLabelQueryHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<RetrieveLabelQuery.Response>> Handle(RetrieveLabelQuery request, CancellationToken cancellationToken)
    {
        // The SqlParameter(name, value) constructor leaves the SQL type to be inferred from
        // request.Id.
        var parameters = new List<SqlParameter>
        {
            new("@Id", request.Id),
        };

        var label = await dapperRepository.RetrieveAsync<Label>("pos.Labels_Retrieve", parameters);

        // A null label Id becomes 0 through GetValueOrDefault. The arguments are positional and
        // must follow the Response constructor's order.
        var response = new RetrieveLabelQuery.Response(
            label.Id.GetValueOrDefault(),
            label.TypeOfLabel,
            label.Name,
            label.Dpi,
            label.Height,
            label.Width,
            label.CodeZPL);

        return Result<RetrieveLabelQuery.Response>.Success(response);
    }
}
