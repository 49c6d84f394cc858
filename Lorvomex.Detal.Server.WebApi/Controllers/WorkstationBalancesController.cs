/*
 * Takes a workstation balance deposit through a POST authorized at class level. It sends the
 * SaveWorkstationBalanceCommand through MediatR and lets ControllerBaseExt.ResolveResult build the
 * response.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Workstations.Commands;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.WebApi.Extensions;

namespace Lorvomex.Detal.Server.WebApi.Controllers;

[Route("api/[controller]")]
[ApiController]
[JwtAuthorize]
public class WorkstationBalancesController(IMediator mediator) : ControllerBase
{
    private readonly IMediator _mediator = mediator;

    [HttpPost]
    public async Task<IActionResult> PostWorkstation([FromBody] SaveWorkstationBalanceCommand deposit)
    {
        var result = await _mediator.Send(deposit);

        // Accepted is passed as a method group to produce the 202 success response. Error codes
        // 400 and 401 keep their status, and every other code becomes 400.
        return ControllerBaseExt.ResolveResult(
            this,
            result,
            Accepted,
            (data, err) =>
            {
                return err switch
                {
                    400 => BadRequest(data),
                    401 => Unauthorized(data),
                    _ => BadRequest(data)
                };
            }
        );
    }
}
