/*
 * Serves labels read-only. The list action and the by-id action each send a query through MediatR
 * and pass the result to ResolveResult, which answers Ok on success.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.WebApi.Extensions;

namespace Lorvomex.Detal.Server.WebApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [JwtAuthorize]
    public class LabelsController(IMediator mediator) : ControllerBase
    {
        private readonly IMediator mediator = mediator;

        [HttpGet]
        public async Task<IActionResult> Get() =>
            this.ResolveResult(
                await mediator.Send(new RetrieveAllLabelsQuery()),
                data => Ok(data)
            );

        /// <summary>
        /// The int route constraint keeps non-numeric segments off this action. Error code 404 maps
        /// to NotFound, and any other code maps to BadRequest.
        /// </summary>
        [HttpGet]
        [Route("{id:int}")]
        public async Task<IActionResult> Get(int id) =>
            this.ResolveResult(
                await mediator.Send(new RetrieveLabelQuery(id)),
                data => Ok(data),
                (data, err) => err switch
                {
                    404 => NotFound(data),
                    _ => BadRequest(data)
                }
            );
    }
}
