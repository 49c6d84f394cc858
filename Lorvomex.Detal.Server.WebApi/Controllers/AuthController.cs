/*
 * Exposes the authentication endpoints. Most actions send their body through MediatR and turn the
 * result into a response with ResolveResult, giving each action its own map from error codes to
 * status codes. The revoke actions instead publish a notification for the signed-in user. Token
 * and HasAccess share one route across API versions: version 1.0 takes a password and 2.0 takes a
 * card number. The other routes are not pinned to a version, so they serve both.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;
using Lorvomex.Detal.Server.Application.Features.Auth.Commands;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queries;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.WebApi.Extensions;
using Asp.Versioning;
using Lorvomex.Detal.Server.Application.Features;


namespace Lorvomex.Detal.Server.WebApi.Controllers;

[Route("api/[controller]")]
[ApiController]
[ApiVersion("1.0")]
[ApiVersion("2.0")]
public class AuthController : ControllerBase
{
    private readonly IMediator mediator;

    public AuthController(IMediator mediator)
    {
        this.mediator = mediator;
    }

    [HttpPost]
    [Route("Token")]
    [MapToApiVersion("1.0")]
    public async Task<IActionResult> TokenByPassword([FromBody] IssueTokenByPasswordCommand issueToken)
    {
        var result = await mediator.Send(issueToken);

        // A failed result's error code is mapped here, with numeric codes and ErrorCode constants
        // sharing arms. An inactive user gets 401 and an exceeded session limit gets 402; any
        // unlisted code becomes 400.
        return this.ResolveResult(result, Ok, (data, err) => err switch
        {
            401 or ErrorCode.AUTH_USER_INACTIVE => Unauthorized(data),
            403 => this.Forbidden(data),
            402 or ErrorCode.AUTH_SESSION_LIMIT_EXCEEDED => this.PaymentRequired(data),
            503 => this.ServiceUnavailable(data),
            _ => BadRequest(data)
        });
    }

    /// <summary>
    /// This is version 2.0 of the Token route, with the same error mapping as version 1.0; the
    /// credential in the body is a card number.
    /// </summary>
    [HttpPost]
    [Route("Token")]
    [MapToApiVersion("2.0")]
    public async Task<IActionResult> TokenByCardNumber([FromBody] IssueTokenByCardNumberCommand issueToken)
    {
        var result = await mediator.Send(issueToken);

        return this.ResolveResult(result, Ok, (data, err) => err switch
        {
            401 or ErrorCode.AUTH_USER_INACTIVE => Unauthorized(data),
            403 => this.Forbidden(data),
            402 or ErrorCode.AUTH_SESSION_LIMIT_EXCEEDED => this.PaymentRequired(data),
            503 => this.ServiceUnavailable(data),
            _ => BadRequest(data)
        });
    }

    [HttpPost]
    [Route("Refresh")]
    public async Task<IActionResult> Refresh([FromBody] RefreshTokenCommand refreshToken)
    {
        var result = await mediator.Send(refreshToken);

        // Unlike the Token actions, AUTH_SESSION_LIMIT_EXCEEDED has no arm here, so it becomes
        // 400; only numeric 402 yields Payment Required.
        return this.ResolveResult(result, Ok, (data, err) => err switch
        {
            401 or ErrorCode.AUTH_USER_INACTIVE => Unauthorized(data),
            403 => this.Forbidden(data),
            402 => this.PaymentRequired(data),
            503 => this.ServiceUnavailable(data),
            _ => BadRequest(data)
        });
    }

    [HttpPost]
    [JwtAuthorize]
    [Route("Revoke")]
    public async Task<IActionResult> Revoke()
    {
        // The token id is read from the standard sid claim of the caller's JWT; if the claim is
        // missing or not a Guid, hasValidTokenId is false.
        var hasValidTokenId = Guid.TryParse(User.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/sid"), out var tokenId);

        if (hasValidTokenId is true)
        {
            // The command is published rather than sent, so no result is read. Without a valid id
            // nothing is revoked, yet the caller still gets 204.
            await mediator.Publish(new RevokeTokenCommand(this.CurrentUserId(), tokenId));
        }

        return NoContent();
    }

    [HttpPost]
    [JwtAuthorize]
    [Route("RevokeAll")]
    public async Task<IActionResult> RevokeAll()
    {
        // 204 is returned once publishing completes, whatever the handlers did, unless one of them
        // throws.
        await mediator.Publish(new RevokeAllTokensCommand(this.CurrentUserId()));
        return NoContent();
    }

    [HttpPost]
    [Route("ValidatePassword")]
    public async Task<IActionResult> ValidateByPassword([FromBody] ValidateUserByPasswordCommand validateUser)
    {
        var result = await mediator.Send(validateUser);

        // Validation has no 402 or 503 arms, so those codes come back as 400.
        return this.ResolveResult(result, Ok, (data, err) => err switch
        {
            401 or ErrorCode.AUTH_USER_INACTIVE => Unauthorized(data),
            403 => this.Forbidden(data),
            _ => BadRequest(data)
        });
    }

    [HttpPost]
    [Route("ValidateCardNumber")]
    public async Task<IActionResult> ValidateByCardNumber([FromBody] ValidateUserByCardNumberCommand validateUser)
    {
        var result = await mediator.Send(validateUser);

        return this.ResolveResult(result, Ok, (data, err) => err switch
        {
            401 or ErrorCode.AUTH_USER_INACTIVE => Unauthorized(data),
            403 => this.Forbidden(data),
            _ => BadRequest(data)
        });
    }

    [HttpPost]
    [Route("HasAccess")]
    [MapToApiVersion("1.0")]
    public async Task<IActionResult> HasPermission([FromBody] HasPermissionByPasswordQuery request)
    {
        var result = await mediator.Send(request);

        // Forbidden is tied to AUTH_INSUFFICIENT_PERMISSION here, not to numeric 403, which falls
        // to 400 like any other unlisted code.
        return this.ResolveResult(result, Ok, (data, err) => err switch
        {
            401 or ErrorCode.AUTH_USER_INACTIVE => Unauthorized(data),
            ErrorCode.AUTH_INSUFFICIENT_PERMISSION => this.Forbidden(data),
            _ => BadRequest(data)
        });
    }

    /// <summary>
    /// This is version 2.0 of HasAccess, which identifies the user by card number and uses the same
    /// mapping as version 1.0.
    /// </summary>
    [HttpPost]
    [Route("HasAccess")]
    [MapToApiVersion("2.0")]
    public async Task<IActionResult> HasPermission([FromBody] HasPermissionByCardNumberQuery request)
    {
        var result = await mediator.Send(request);

        return this.ResolveResult(result, Ok, (data, err) => err switch
        {
            401 or ErrorCode.AUTH_USER_INACTIVE => Unauthorized(data),
            ErrorCode.AUTH_INSUFFICIENT_PERMISSION => this.Forbidden(data),
            _ => BadRequest(data)
        });
    }
}
