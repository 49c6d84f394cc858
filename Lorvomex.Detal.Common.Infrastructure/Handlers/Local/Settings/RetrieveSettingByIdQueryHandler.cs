/*
 * Reads a setting from the local LiteDB store by its document Id and returns it mapped to
 * RetrieveSettingQueryResponse. Of the settings lookups here, it is the only one that reports a
 * missing setting as a failure, with status 404. Other exceptions are logged and returned as a
 * failed Result with the message.
 */
using AutoMapper;

using MediatR;

using Microsoft.Extensions.Logging;

using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Features.Settings.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

using ILiteRepository = LiteDB.ILiteRepository;
using Setting = Lorvomex.Detal.Common.DAL.DTO.Setting;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.Settings;

internal class RetrieveSettingByIdQueryHandler : IRequestHandler<RetrieveSettingByIdQuery, IResult<RetrieveSettingQueryResponse>>
{

    private readonly IMapper mapper;
    private readonly ILogger<RetrieveSettingByIdQueryHandler> logger;
    private readonly ILiteRepository repository;



    public RetrieveSettingByIdQueryHandler(
        IMapper mapper,
        ILogger<RetrieveSettingByIdQueryHandler> logger,
        ILiteRepository repository)
    {
        this.mapper = mapper;
        this.logger = logger;
        this.repository = repository;
    }


    public async Task<IResult<RetrieveSettingQueryResponse>> Handle(RetrieveSettingByIdQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var setting = repository.SingleById<Setting>(request.Id);
            // A null result means no setting has this Id; the failure message and the 404 code let
            // callers treat it as not found rather than as an empty response.
            if (setting is null)
            {

                return await Result<RetrieveSettingQueryResponse>.FailAsync("Nie udało sie odnaleźć ustawienia o podanym ID", 404);
            }
            var response = mapper.Map<RetrieveSettingQueryResponse>(setting);

            return await Result<RetrieveSettingQueryResponse>.SuccessAsync(response);

        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Wystąpił błąd podczas obsługiwania RetrieveSettingByIdQuery");
            return await Result<RetrieveSettingQueryResponse>.FailAsync(ex.Message);
        }
    }
}
