/*
 * Reports the current licence held by ILicenceService. Handle runs synchronously and hands back
 * finished tasks through FailAsync and SuccessAsync.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Application.Features.Auth.Responses;
using Lorvomex.Detal.Server.Infrastructure.Services;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queries;

public class RetrieveLicenceQueryHandler : IRequestHandler<RetrieveLicenceQuery, IResult<RetrieveLicenceQueryResponse>>
{
    private readonly ILicenceService licenceService;

    public RetrieveLicenceQueryHandler(ILicenceService licenceService)
    {
        this.licenceService = licenceService;
    }

    public Task<IResult<RetrieveLicenceQueryResponse>> Handle(RetrieveLicenceQuery request,
        CancellationToken cancellationToken)
    {
        var licence = licenceService.GetLicence();

        // With no licence, the result is a failure with no message or code. Otherwise UserLimit,
        // ExpireDate, IsDemo, Nip and Key are copied into the response in that order.
        if (licence == null)
        {
            return Result<RetrieveLicenceQueryResponse>.FailAsync();
        }
        return Result<RetrieveLicenceQueryResponse>.SuccessAsync(
            new RetrieveLicenceQueryResponse(licence.UserLimit, licence.ExpireDate, licence.IsDemo, licence.Nip, licence.Key));
    }
}
