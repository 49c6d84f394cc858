/*
 * Takes a terminal transaction posted as JSON by an authorized caller and sends it through
 * MediatR. Success returns 202 Accepted, error code 401 returns Unauthorized, and any other error
 * returns BadRequest.
 */
namespace Lorvomex.Detal.Server.WebApi.Controllers;

using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Payments.Commands;
using Lorvomex.Detal.Server.WebApi.Extensions;

[Route("api/[controller]")]
[ApiController]
[Auth.Attributes.JwtAuthorize()]
public class AdyenController(IMediator mediator) : ControllerBase
{
    [HttpPost]
    public async Task<IActionResult> SaveAdyenTransaction([FromBody] SaveAdyenTerminalTransactionCommand command) => 
        this.ResolveResult(await mediator.Send(command), () => Accepted(),
            (data, err) => err switch
            {
                401 => Unauthorized(data),
                _ => BadRequest(data),
            });
}
