/*
 * Changes only the display order of a product group, which is stored as the product group order
 * attribute of its dictionary element. Handle fails with UNAUTHORIZED when no user is signed in.
 * Otherwise it runs the attribute update procedure with the order as a string, the same procedure
 * and attribute the group save handler uses.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Products.Commands;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Commands;

public class UpdateProductGroupOrderCommandHandler : IRequestHandler<UpdateProductGroupOrderCommand, IResult>
{
    private readonly ICurrentAppUserService currentAppUserService;
    private readonly DapperRepository dapperRepository;

    public UpdateProductGroupOrderCommandHandler(ICurrentAppUserService currentAppUserService, DapperRepository dapperRepository)
    {
        this.currentAppUserService = currentAppUserService;
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult> Handle(UpdateProductGroupOrderCommand request, CancellationToken cancellationToken)
    {
        if (this.currentAppUserService.User() == null) { return Result.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED); }
        // No repository scope is opened here, so the procedure runs as a single call with no
        // Commit step.
        await this.dapperRepository.ExecuteProcedureAsync("pos.Dictionaries_UpdateDictionaryElementAttribute",
            new List<SqlParameter>()
                .AddParameter("@StringValue", SqlDbType.NVarChar, request.Order.ToString())
                .AddParameter("@AttributeName", SqlDbType.NVarChar, Dictionary.Attribute.PRODUCT_GROUP_ORDER)
                .AddParameter("@ElementId", SqlDbType.Int, request.ElementId));

        return Result.Success();
    }
}
