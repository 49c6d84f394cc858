/*
 * Applies a new licence key and Nip through the licence service and turns its two known exception
 * types into failed results with distinct error codes.
 */
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Infrastructure.Exceptions;
using Lorvomex.Detal.Server.Infrastructure.Services;
using Lorvomex.Detal.Server.Shared.Wrappers;
using MediatR;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Commands;

public class UpdateLicenceCommandHandler(ILicenceService licenceService) : IRequestHandler<UpdateLicenceCommand, IResult>
{
    /// <summary>
    /// The work runs synchronously, and SuccessAsync or FailAsync wraps the outcome in a completed
    /// Task.
    /// </summary>
    public Task<IResult> Handle(UpdateLicenceCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Exceptions other than these two types are not caught and propagate to the caller.
            licenceService.Update(request.LicenceKey, request.Nip);
            return Result.SuccessAsync();
        }
        catch (LicenceIsInvalidException e)
        {
            return Result.FailAsync(e.Message, ErrorCode.AUTH_INVALID_LICENCE);
        }
        catch (LicenceVerificationException e)
        {
            return Result.FailAsync(e.Message, ErrorCode.AUTH_LICENCE_VERIFICATION_EXCEPTION);
        }
    }
}
