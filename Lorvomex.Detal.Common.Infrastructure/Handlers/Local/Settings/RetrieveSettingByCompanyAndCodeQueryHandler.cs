/*
 * Looks up one stored setting by company id and code and returns it mapped to a response object. A
 * missing setting is not an error: the caller gets a successful result wrapping an empty response.
 * Only exceptions produce a failed result, after being logged.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Features.Settings.Responses;
using Lorvomex.Detal.Common.DAL.DTO;
using Lorvomex.Detal.Server.Shared.Wrappers;
using LiteDB;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.Settings;

internal class RetrieveSettingByCompanyAndCodeQueryHandler(
    IMapper mapper,
    ILogger<RetrieveSettingByCompanyAndCodeQueryHandler> logger,
    ILiteRepository repository
    ) : IRequestHandler<RetrieveSettingByCompanyAndCodeQuery, IResult<RetrieveSettingQueryResponse>>
{
    public async Task<IResult<RetrieveSettingQueryResponse>> Handle(RetrieveSettingByCompanyAndCodeQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // Both company id and code must match. Only the first match is taken, so any
            // duplicates after it are never seen.
            var result = repository.FirstOrDefault<Setting>(x => x.CompanyId == request.CompanyId && x.Code == request.Code);

            if (result is not null)
            {
                return await Result<RetrieveSettingQueryResponse>.SuccessAsync(mapper.Map<RetrieveSettingQueryResponse>(result));
            }
            else
            {
                // By the result status alone, callers cannot tell a missing setting from one whose
                // mapped values are empty.
                return await Result<RetrieveSettingQueryResponse>.SuccessAsync(new RetrieveSettingQueryResponse { });
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Wystąpił błąd podczas obsługiwania RetrieveSettingByCompanyAndCodeQuery");
            return await Result<RetrieveSettingQueryResponse>.FailAsync(ex.Message);
        }
    }
}
