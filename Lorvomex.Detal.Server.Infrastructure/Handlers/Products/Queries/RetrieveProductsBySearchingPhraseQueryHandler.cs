/*
 * Searches products by a normalized phrase only, priced with the sale price type of the calling
 * workstation. It resolves the workstation, reads its cached settings and falls back to the common
 * settings for the price type. It returns the rows of a single stored procedure unchanged. The
 * steps match the filtered search, but only the phrase and the price type are sent.
 */
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.Wrappers;
using MediatR;
using System.Data;
using System.Data.SqlClient;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Queries;
public class RetrieveProductsBySearchingPhraseHandler : IRequestHandler<RetrieveProductsBySearchingPhraseQuery, IResult<RetrieveProductsBySearchingPhraseQueryResponse>>
{
    private readonly DapperRepository dapperRepository;
    private readonly ICommonCache commonCache;
    private readonly IWorkstationCache workstationCache;
    private readonly ICurrentWorkstationService currentWorkstationService;

    public RetrieveProductsBySearchingPhraseHandler(DapperRepository dapperRepository, ICommonCache commonCache, IWorkstationCache workstationCache, ICurrentWorkstationService currentWorkstationService)
    {
        this.dapperRepository = dapperRepository;
        this.commonCache = commonCache;
        this.workstationCache = workstationCache;
        this.currentWorkstationService = currentWorkstationService;
    }

    public async Task<IResult<RetrieveProductsBySearchingPhraseQueryResponse>> Handle(RetrieveProductsBySearchingPhraseQuery request, CancellationToken cancellationToken)
    {
        var workstation = currentWorkstationService.Workstation();
        // A request that cannot be tied to a workstation fails with UNAUTHORIZED before the
        // settings or the database are touched.
        if (workstation == null)
            return Result<RetrieveProductsBySearchingPhraseQueryResponse>.Fail("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);

        var setting = await workstationCache.GetSettings(workstation.Id);

        // The common settings are read only when the workstation has no SalePriceTypeId of its
        // own.
        var salePriceType = setting.SalePriceTypeId ?? commonCache.GetSettings().Result.GetSalePriceType(SalePriceType.NetPurchasePrice);
        string searchPhrase = SearchPhrase.Create(request.SearchingPhrase);
        // Only two parameters are sent, so no warehouse, price range or sorting filter applies
        // here. @SerachingPhrase keeps the name the procedure expects.
        var parameters = new List<SqlParameter>()
                .AddParameter("@SerachingPhrase", SqlDbType.NVarChar, searchPhrase)
                .AddParameter("@SalePriceType", SqlDbType.Int, salePriceType);

        var products = await dapperRepository.RetrieveListAsync<RetrieveProductsBySearchingPhraseQueryResponse.ProductSearch>("pos.RetrieveProductsBySearchingPhrase", parameters);
        return Result<RetrieveProductsBySearchingPhraseQueryResponse>.Success(new RetrieveProductsBySearchingPhraseQueryResponse(products));
    }
}
