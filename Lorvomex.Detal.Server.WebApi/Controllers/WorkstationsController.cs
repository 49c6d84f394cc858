/*
 * Registers workstations and reads or updates their settings over HTTP. Each action wraps its
 * input in a MediatR command or query and awaits the wrapped result. It then hands that result to
 * ControllerBaseExt.ResolveResult with a success factory and, in all but the parameterless Get, a
 * switch from error codes to status codes. The class itself carries no JwtAuthorize, so only the
 * actions marked with it are authorized. The existence check, registration and the workstation
 * list are not marked. Registration answers 201 with a link to the by-id Get, and a settings
 * update answers 204.
 */
using Lorvomex.Detal.Server.Application.Features.Workstations.Commands;
using Lorvomex.Detal.Server.Application.Features.Workstations.Queries;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.WebApi.Extensions;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.WebApi.Controllers;

[ApiController]
[Route("api/[controller]")]
public class WorkstationsController(IMediator mediator) : ControllerBase
{
    private readonly IMediator _mediator = mediator;

    /// <summary>
    /// Sprawdza czy stanowisko o podanej nazwie istnieje w systemie.
    /// </summary>
    /// <param name="machineName">Nazwa testowanego systemu.</param>        
    [HttpHead]
    public async Task<IActionResult> Head(string machineName)
    {
        // machineName has no route segment and is a simple type, so ApiController binding reads it
        // from the query string, as in HEAD /api/Workstations?machineName=POS-01.
        var query = new IsWorkstationExistByMachineNameQuery(machineName);
        var result = await _mediator.Send(query);

        var response = ControllerBaseExt.ResolveResult(
            this,
            result,
            Ok,
            (data, err) =>
            {
                // Error code 404 maps to Not Found, and every other code, 400 included, maps to
                // Bad Request.
                return err switch
                {
                    400 => BadRequest(data),
                    404 => NotFound(data),
                    _ => BadRequest(data)
                };
            }
        );

        return response;
    }

    /// <summary>
    /// Rejestruje stanowisko w systemie.    
    /// </summary>     
    /// <param name="command">Polecenie zapisu nowego stanowiska</param>
    [HttpPost]
    public async Task<IActionResult> Post([FromBody] SaveWorkstationCommand command)
    {
        var response = await _mediator.Send(command);

        // CreatedAtAction links to an action named Get. The workstationId route value matches the
        // {workstationId:int} overload, so a workstation saved with Id 7 gets Location
        // /api/Workstations/7.
        return ControllerBaseExt.ResolveResult(
            this,
            response,
            data => CreatedAtAction(nameof(Get), new { workstationId = data.Id }, data),
            (data, err) =>
            {
                // Only 400 and 401 are told apart here, so any other code, including 404, is
                // reported as 400.
                return err switch
                {
                    400 => BadRequest(data),
                    401 => Unauthorized(data),
                    _ => BadRequest(data)
                };
            }
       );
    }

    /// <summary>
    /// Aktualizuje ustawienia danego stanowiska.     
    /// </summary>    
    /// <param name="command">Polecenie aktualizacji stanowiska.</param>
    [JwtAuthorize]
    [HttpPut]
    public async Task<IActionResult> Put([FromBody] SaveWorkstationSettingsCommand command)
    {
        var response = await _mediator.Send(command);

        // NoContent takes no arguments, so the success payload is not sent back and the caller
        // gets 204 with an empty body.
        return ControllerBaseExt.ResolveResult(
            this,
            response,
            NoContent,
            (data, err) =>
            {
                // Unlike registration, this action also maps 404, so a 404 code from the handler
                // surfaces as Not Found instead of falling through to Bad Request.
                return err switch
                {
                    400 => BadRequest(data),
                    401 => Unauthorized(data),
                    404 => NotFound(data),
                    _ => BadRequest(data)
                };
            }
        );
    }


    /// <summary>
    /// Pobiera ustawienia stanowiska o podanym ID.
    /// </summary>
    /// <param name="workstationId">Id stanowiska</param>
    [JwtAuthorize]
    [HttpGet]
    [Route("{workstationId:int}")]
    public async Task<IActionResult> Get(int workstationId)
    {
        // The :int constraint routes only integer segments here. Literal paths such as Settings or
        // GiftCardConfiguration never bind to this action, and a non-numeric id does not match it.
        var response = await _mediator.Send(new RetrieveWorkstationSettingsByIdQuery(workstationId));

        return ControllerBaseExt.ResolveResult(
            this,
            response,
            Ok,
            (data, err) =>
            {
                return err switch
                {
                    400 => BadRequest(data),
                    404 => NotFound(data),
                    _ => BadRequest(data)
                };
            }
       );
    }

    /// <summary>
    /// Pobiera wszystkie stanowiska.    
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Get()
    {
        var response = await _mediator.Send(new RetrieveAllWorkstationsQuery());

        // No error delegate is supplied, so failures depend entirely on how ResolveResult treats a
        // null delegate.
        return ControllerBaseExt.ResolveResult(
            this,
            response,
            Ok,
            null);
    }

    #region USTAWIENIA DODATKOWE

    /// <summary>
    /// Sprawdza ustawienia dodatkowe drukarek konfiguracji płatności dla tego stanowiska.
    /// </summary>
    /// <param name="additionalPaymentMethodId">Id dodatkowej metody płatności</param>
    [JwtAuthorize]
    [HttpGet]
    [Route("AdditionalPaymentConfiguration/{additionalPaymentMethodId:int}")]
    public async Task<IActionResult> AdditionalPaymentConfiguration(int additionalPaymentMethodId)
    {
        // The query type is written with its full namespace because
        // Application.Features.Common.Queries is not among the using directives.
        var response = await _mediator.Send(new Application.Features.Common.Queries.CheckAdditionalPaymentConfigurationQuery(additionalPaymentMethodId));

        return ControllerBaseExt.ResolveResult(
            this,
            response,
            Ok,
            (data, err) =>
            {
                // The ErrorCode members are used as constant patterns, so they must be
                // compile-time constants. NOT_FOUND becomes 404 and DISABLED becomes 409 Conflict.
                return err switch
                {
                    400 => BadRequest(data),
                    401 => Unauthorized(data),
                    ErrorCode.ADDITIONAL_PAYMENT_CONFIGURATION_NOT_FOUND => NotFound(data),
                    ErrorCode.ADDITIONAL_PAYMENT_CONFIGURATION_DISABLED => Conflict(data),
                    _ => BadRequest(data)
                };
            }
        );
    }

    #endregion


    /// <summary>
    /// Sprawdza ustawienia dodatkowe drukarek konfiguracji kart podarunkowych dla tego stanowiska.
    /// </summary>
    [JwtAuthorize]
    [HttpGet]
    [Route("GiftCardConfiguration")]
    public async Task<IActionResult> GiftCardConfiguration()
    {
        var response = await _mediator.Send(new Application.Features.Common.Queries.CheckGiftCardConfigurationQuery());

        return ControllerBaseExt.ResolveResult(
            this,
            response,
            Ok,
            (data, err) =>
            {
                // The two not-found codes both map to 404, so a caller can tell them apart only by
                // the payload. A disabled configuration yields 409.
                return err switch
                {
                    400 => BadRequest(data),
                    401 => Unauthorized(data),
                    ErrorCode.GIFT_CARD_CONFIGURATION_NOT_FOUND => NotFound(data),
                    ErrorCode.GIFT_CARD_CONFIGURATION_SETTINGS_NOT_FOUND => NotFound(data),
                    ErrorCode.GIFT_CARD_CONFIGURATION_DISABLED => Conflict(data),
                    _ => BadRequest(data)
                };
            }
        );
    }

    /// <summary>
    /// Pobiera bieżące ustawienia stanowiska.
    /// </summary>
    [JwtAuthorize]
    [HttpGet]
    [Route("Settings")]
    public async Task<IActionResult> GetCurrentWorkstationSettings()
    {
        var response = await _mediator.Send(new Application.Features.Workstations.Queries.RetrieveCurrentWorkStationSettingsQuery());

        return ControllerBaseExt.ResolveResult(
            this,
            response,
            Ok,
            (data, err) =>
            {
                // Unlike every other arm in this controller, 404 returns NotFound() with no body,
                // so the error data is dropped for that case.
                return err switch
                {
                    400 => BadRequest(data),
                    404 => NotFound(),
                    _ => BadRequest(data)
                };
            }
        );
    }
}
