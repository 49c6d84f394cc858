/*
 * Two MediatR handlers load every product group through named stored procedures and return them in
 * a success result. One uses "pos.ProductGroups_RetrieveAllWithDictionary" and the other
 * "pos.ProductGroups_RetrieveAllNoPhotoWithDictionary". Each maps rows straight into the nested
 * ProductGroup type of its own response. Neither handler reads anything from its request, so every
 * call returns the full set.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;


/// <summary>
/// Handles RetrieveAllProductGroupsQuery, and its result rows come from the procedure variant that
/// is not the NoPhoto one.
/// </summary>
public class RetrieveAllProductGroupsQueryHandler : IRequestHandler<RetrieveAllProductGroupsQuery, IResult<RetrieveAllProductGroupsQueryResponse>>
{
    private readonly Detal.DataAccess.Repositories.DapperRepository dapperRepository;
    public RetrieveAllProductGroupsQueryHandler(Detal.DataAccess.Repositories.DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<RetrieveAllProductGroupsQueryResponse>> Handle(RetrieveAllProductGroupsQuery request, CancellationToken cancellationToken)
    {
        // Rows are bound directly to the response's nested ProductGroup type, so its property
        // names must line up with the procedure's column names.
        var data = await this.dapperRepository.RetrieveListAsync<RetrieveAllProductGroupsQueryResponse.ProductGroup>("pos.ProductGroups_RetrieveAllWithDictionary");

        return Result<RetrieveAllProductGroupsQueryResponse>.Success(new RetrieveAllProductGroupsQueryResponse(data));
    }
}
/// <summary>
/// Handles the separate WithoutPhoto query type and has its own response type, so callers choose
/// the variant by which query they send.
/// </summary>
public class RetrieveAllProductGroupsQueryWithoutPhotoHandler : IRequestHandler<RetrieveAllProductGroupsWithoutPhotoQuery, IResult<RetrieveAllProductGroupsWithoutPhotoQueryResponse>>
{
    private readonly Detal.DataAccess.Repositories.DapperRepository dapperRepository;
    public RetrieveAllProductGroupsQueryWithoutPhotoHandler(Detal.DataAccess.Repositories.DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<RetrieveAllProductGroupsWithoutPhotoQueryResponse>> Handle(RetrieveAllProductGroupsWithoutPhotoQuery request, CancellationToken cancellationToken)
    {
        // Only the procedure name and the row type differ from the handler above, and the steps
        // are otherwise the same.
        var data = await this.dapperRepository.RetrieveListAsync<RetrieveAllProductGroupsWithoutPhotoQueryResponse.ProductGroup>("pos.ProductGroups_RetrieveAllNoPhotoWithDictionary");

        return Result<RetrieveAllProductGroupsWithoutPhotoQueryResponse>.Success(new RetrieveAllProductGroupsWithoutPhotoQueryResponse(data));
    }
}
