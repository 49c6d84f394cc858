/*
 * Returns the calling user's permissions. A single GET sends a parameterless query through
 * MediatR, passing the default cancellation token, and ResolveResult turns success into Ok.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Auth.Queries;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.WebApi.Extensions;

namespace Lorvomex.Detal.Server.WebApi.Controllers
{
    [Route("api/[controller]")]
    [JwtAuthorize]
    [ApiController]
    public class PermissionsController(IMediator mediator) : ControllerBase
    {
        private readonly IMediator mediator = mediator;

        [HttpGet("CurrentUser")]
        public async Task<IActionResult> Get() => this.ResolveResult(await mediator.Send(new RetrieveCurrentUserPermissionQuery(), default), data => Ok(data));
    }
}
