/*
 * Returns every setting stored in the local LiteDB store for one company, mapped into the list
 * item type nested in RetrieveSettingsByCompanyQueryResponse. Exceptions are logged and returned
 * as a failed Result with the exception message.
 */
using AutoMapper;

using MediatR;

using Microsoft.Extensions.Logging;

using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Features.Settings.Responses;
using Lorvomex.Detal.Common.DAL.DTO;
using Lorvomex.Detal.Server.Shared.Wrappers;

using ILiteRepository = LiteDB.ILiteRepository;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.Settings;

internal class RetrieveSettingsByCompanyQueryHandler : IRequestHandler<RetrieveSettingsByCompanyQuery, IResult<RetrieveSettingsByCompanyQueryResponse>>
{

    private readonly IMapper mapper;
    private readonly ILogger<RetrieveSettingsByCompanyQueryHandler> logger;
    private readonly ILiteRepository repository;



    public RetrieveSettingsByCompanyQueryHandler(
        IMapper mapper,
        ILogger<RetrieveSettingsByCompanyQueryHandler> logger,
        ILiteRepository repository)
    {
        this.mapper = mapper;
        this.logger = logger;
        this.repository = repository;
    }


    public async Task<IResult<RetrieveSettingsByCompanyQueryResponse>> Handle(RetrieveSettingsByCompanyQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // Fetch runs the filter and returns the matching settings as a list; a company with no
            // settings yields an empty list.
            var settings = repository.Fetch<Setting>(x => x.CompanyId == request.CompanyId);

            // Each setting is mapped to RetrieveSettingsByCompanyQueryResponse.Setting and the
            // list is wrapped in a success Result, so an empty list still succeeds.
            return await Result<RetrieveSettingsByCompanyQueryResponse>.SuccessAsync(new RetrieveSettingsByCompanyQueryResponse(mapper.Map<List<RetrieveSettingsByCompanyQueryResponse.Setting>>(settings)));

        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Wystąpił błąd podczas obsługiwania RetrieveSettingsByCompanyQuery");
            return await Result<RetrieveSettingsByCompanyQueryResponse>.FailAsync(ex.Message);
        }
    }
}
