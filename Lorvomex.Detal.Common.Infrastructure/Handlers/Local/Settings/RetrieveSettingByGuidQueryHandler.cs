/*
 * Finds a setting in the local LiteDB store by Guid alone and returns it mapped to
 * RetrieveSettingQueryResponse, logging any exception and returning it as a failed Result.
 */
using AutoMapper;

using MediatR;

using Microsoft.Extensions.Logging;

using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Features.Settings.Responses;
using Lorvomex.Detal.Common.DAL.DTO;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.Settings;

internal class RetrieveSettingByGuidQueryHandler : IRequestHandler<RetrieveSettingByGuidQuery, IResult<RetrieveSettingQueryResponse>>
{

    private readonly IMapper mapper;
    private readonly ILogger<RetrieveSettingByGuidQueryHandler> logger;
    private readonly LiteDB.ILiteRepository repository;



    public RetrieveSettingByGuidQueryHandler(
        IMapper mapper,
        ILogger<RetrieveSettingByGuidQueryHandler> logger,
        LiteDB.ILiteRepository repository)
    {
        this.mapper = mapper;
        this.logger = logger;
        this.repository = repository;
    }


    public async Task<IResult<RetrieveSettingQueryResponse>> Handle(RetrieveSettingByGuidQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // The company is not part of the filter, so if the same Guid appears under several
            // companies, the first document found is used.
            var setting = repository.FirstOrDefault<Setting>(x => x.Guid == request.Guid);

            // There is no null check before mapping: when nothing matches, whatever the mapper
            // produces from a null setting is returned as success.
            var response = mapper.Map<RetrieveSettingQueryResponse>(setting);

            return await Result<RetrieveSettingQueryResponse>.SuccessAsync(response);

        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Wystąpił błąd podczas obsługiwania RetrieveSettingByGuidQuery");
            return await Result<RetrieveSettingQueryResponse>.FailAsync(ex.Message);
        }
    }
}
