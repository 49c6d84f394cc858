/*
 * Extensions that turn application result objects into MVC action results, read the current user
 * id and return a few status codes that lack their own helpers. Both ResolveResult overloads
 * branch the same way: a null result gives 501, success calls onSuccess, a validation failure
 * gives 400, an exception result gives 500, and any other failure goes to onFailure or falls back
 * to 400.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using System;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Server.WebApi.Extensions;

public static class ControllerBaseExt
{
    /// <summary>
    /// The branches run in a fixed order, so a result implementing both IFailedValidationResult and
    /// IExceptionResult yields 400, never 500.
    /// </summary>
    public static ActionResult ResolveResult<T>(this ControllerBase controller,
        IResult<T> result,
        Func<T, ActionResult> onSuccess,
        Func<FailedResponse, int?, ActionResult>? onFailure = null)
    {
        if (controller == null)
        {
            throw new ArgumentNullException(nameof(controller));
        }

        if (result == null)
        {
            // A null result is answered with 501 instead of throwing, unlike a null controller.
            return controller.StatusCode(501);
        }

        if (result.IsSuccess)
        {
            return onSuccess(result.Data);
        }

        if (result is IFailedValidationResult validationResult)
        {
            return controller.BadRequest(new FailedResponse(validationResult.ErrorCode, validationResult.Messages));
        }

        if (result is IExceptionResult exceptionResult)
        {
            return controller.StatusCode(500, new FailedResponse(exceptionResult.ErrorCode, exceptionResult.Messages));
        }

        // onFailure also receives the raw ErrorCode so the caller can choose a status per code; it
        // is never called for validation or exception results.
        if (onFailure != null) return onFailure(new FailedResponse(result.ErrorCode, result.Messages), result.ErrorCode);

        return controller.BadRequest(new FailedResponse(result.ErrorCode, result.Messages));
    }

    /// <summary>
    /// Same order of checks as the generic overload, for results that carry no data, so onSuccess
    /// takes no argument.
    /// </summary>
    public static ActionResult ResolveResult(this ControllerBase controller,
        IResult result,
        Func<ActionResult> onSuccess,
        Func<FailedResponse, int?, ActionResult>? onFailure = null)
    {
        if (controller == null)
        {
            throw new ArgumentNullException(nameof(controller));
        }

        if (result == null)
        {
            return controller.StatusCode(501);
        }

        if (result.IsSuccess)
        {
            return onSuccess();
        }

        if (result is IFailedValidationResult validationResult)
        {
            return controller.BadRequest(new FailedResponse(validationResult.ErrorCode, validationResult.Messages));
        }

        if (result is IExceptionResult exceptionResult)
        {
            return controller.StatusCode(500, new FailedResponse(exceptionResult.ErrorCode, exceptionResult.Messages));
        }

        if (onFailure != null) return onFailure(new FailedResponse(result.ErrorCode, result.Messages), result.ErrorCode);

        return controller.BadRequest(new FailedResponse(result.ErrorCode, result.Messages));
    }

    /// <summary>
    /// Returns 0 when the NameIdentifier claim is missing or not an integer; no null check is made
    /// on controller here.
    /// </summary>
    public static int CurrentUserId(this ControllerBase controller)
        => int.TryParse(controller.User.FindFirstValue(ClaimTypes.NameIdentifier), out var id) ? id : 0;

    /// <summary>
    /// HTTP 402 Payment Required.
    /// </summary>
    public static ActionResult PaymentRequired(this ControllerBase controller, FailedResponse response)
        => controller.StatusCode(402, response);

    /// <summary>
    /// HTTP 403 Forbidden – służy do zwracania informacji o braku uprawnień.
    /// </summary>
    public static ActionResult Forbidden(this ControllerBase controller, FailedResponse response)
        => controller.StatusCode(403, response);

    /// <summary>
    /// HTTP 503 Service Unavailable – usługa chwilowo niedostępna.
    /// </summary>
    public static ActionResult ServiceUnavailable(this ControllerBase controller, FailedResponse response)
        => controller.StatusCode(503, response);

    /// <summary>
    /// HTTP 410 Gone.
    /// </summary>
    public static ActionResult Gone(this ControllerBase controller, FailedResponse response)
        => controller.StatusCode(410, response);
}
