/*
 * Looks up one setting in the local LiteDB store by company and Guid and returns it mapped to
 * RetrieveSettingQueryResponse. Lookup errors are logged and returned as a failed Result with the
 * exception message.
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

internal class RetrieveSettingByCompanyAndGuidQueryHandler : IRequestHandler<RetrieveSettingByCompanyAndGuidQuery, IResult<RetrieveSettingQueryResponse>>
{

    private readonly IMapper mapper;
    private readonly ILogger<RetrieveSettingByCompanyAndGuidQueryHandler> logger;
    private readonly ILiteRepository repository;



    public RetrieveSettingByCompanyAndGuidQueryHandler(
        IMapper mapper,
        ILogger<RetrieveSettingByCompanyAndGuidQueryHandler> logger,
        ILiteRepository repository)
    {
        this.mapper = mapper;
        this.logger = logger;
        this.repository = repository;
    }


    public async Task<IResult<RetrieveSettingQueryResponse>> Handle(RetrieveSettingByCompanyAndGuidQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // Both CompanyId and Guid must match; if more than one document matches,
            // FirstOrDefault returns only the first one found.
            var setting = repository.FirstOrDefault<Setting>(x => x.CompanyId == request.CompanyId && x.Guid == request.Guid);

            if (setting is not null)
            {

                var response = mapper.Map<RetrieveSettingQueryResponse>(setting);

                return await Result<RetrieveSettingQueryResponse>.SuccessAsync(response);

            }
            // A missing setting still counts as a success: the caller gets a new, default
            // RetrieveSettingQueryResponse, unlike the by-Id handler, which answers 404, so
            // callers must tell an empty response from a found one themselves.
            return await Result<RetrieveSettingQueryResponse>.SuccessAsync(new RetrieveSettingQueryResponse());


        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Wystąpił błąd podczas obsługiwania RetrieveSettingByCompanyAndGuidQuery");
            return await Result<RetrieveSettingQueryResponse>.FailAsync(ex.Message);
        }
    }
}
