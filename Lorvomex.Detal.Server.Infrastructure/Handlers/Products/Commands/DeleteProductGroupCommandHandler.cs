/*
 * Deletes a product group by its element id through one stored procedure, run inside a
 * serializable unit of work. Outcomes are reported as result objects instead of thrown exceptions.
 * Any exception from opening the scope, running the procedure or committing is caught and returned
 * as a failed result that carries its message.
 */
using Lorvomex.Detal.Server.Application.Features.Products.Commands;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Abstractions;
using MediatR;
using System.Data;
using System.Data.SqlClient;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Commands;

public class DeleteProductGroupCommandHandler : IRequestHandler<DeleteProductGroupCommand, IResult>
{
    private readonly DapperRepository dapperRepository;

    public DeleteProductGroupCommandHandler(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }
    public async Task<IResult> Handle(DeleteProductGroupCommand request, CancellationToken cancellationToken)
    {
        try
        {
            using IUnitOfWork tran = await dapperRepository
                .BeginScope(IsolationLevel.Serializable);
            // Commit is reached only if the procedure returns without throwing. Otherwise control
            // jumps to the catch, and the using declaration disposes the uncommitted scope.
            await InsertOriginalAndDelete(request.ElementId);
            tran.Commit();
            return Result.Success();

        }
        catch (Exception ex)
        {
            return Result.Fail(ex.Message);
        }
    }

    private async Task InsertOriginalAndDelete(int elementId)
    {
        await dapperRepository.ExecuteProcedureAsync("pos.ProductGroups_DeleteWithDictionary",new List<SqlParameter>()
            .AddParameter("@ElementId", SqlDbType.Int, elementId));
    }
}
