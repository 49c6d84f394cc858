/*
 * Serves system information through a single GET action with no JWT authorization, since no
 * JwtAuthorize attribute is applied here.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.WebApi.Extensions;

namespace Lorvomex.Detal.Server.WebApi.Controllers;

[Route("api/[controller]")]
[ApiController]
public class SystemInformationController : ControllerBase
{
    private readonly IMediator mediator;

    public SystemInformationController(IMediator mediator)
    {
        this.mediator = mediator;
    }

    [HttpGet]
    public async Task<IActionResult> Get()
    {
        var data = await mediator.Send(new RetrieveSystemInformationQuery());
        // Any failure, whatever its code, answers 503 with the error as its body.
        return this.ResolveResult(data, Ok, (error, _) => StatusCode(503, error));
    }
}
