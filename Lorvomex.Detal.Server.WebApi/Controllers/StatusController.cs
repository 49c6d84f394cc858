/*
 * Offers two health checks over GET: Ping, which needs a valid JWT, and Alive, which is open to
 * anyone, and both report failure as 503.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.WebApi.Extensions;

namespace Lorvomex.Detal.Server.WebApi.Controllers;

[Route("api/[controller]")]
[ApiController]
public class StatusController : ControllerBase
{
    private readonly IMediator mediator;

    public StatusController(IMediator mediator)
    {
        this.mediator = mediator;
    }

    [HttpGet]
    [Route("Ping")]
    [JwtAuthorize]
    public async Task<IActionResult> Ping()
    {
        var data = await mediator.Send(new PingQuery());
        // A 401 keeps its error inside Unauthorized, and every other failure becomes a bare 503.
        return this.ResolveResult(data, Ok, (error, statusCode) => statusCode == 401 ? Unauthorized(error) : StatusCode(503));
    }

    [HttpGet]
    [Route("Alive")]
    public async Task<IActionResult> Alive()
    {
        var data = await mediator.Send(new AliveQuery());
        return this.ResolveResult(data, Ok, (_, _) => StatusCode(503));
    }
}
