/*
 * Exposes a JWT-protected GET endpoint that sends a RetrieveUnitsOfMeasurementQuery through
 * MediatR and turns the result into an HTTP response with ResolveResult.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.WebApi.Extensions;

namespace Lorvomex.Detal.Server.WebApi.Controllers
{
    [Route("api/[controller]")]
    [JwtAuthorize]
    [ApiController]
    public class ProductUnitsOfMeasureController : ControllerBase
    {
        private readonly IMediator mediator;

        public ProductUnitsOfMeasureController(IMediator mediator)
        {
            this.mediator = mediator;
        }

        // GET: api/ProductUnitsOfMeasure
        [HttpGet]
        public async Task<IActionResult> Get()
        {
            // Unlike the product lookups, error code 404 yields an empty NotFound with no payload,
            // while every other error code becomes BadRequest carrying the payload.
            return this.ResolveResult(
                await mediator.Send(new RetrieveUnitsOfMeasurementQuery()),
                data => Ok(data),
            (data, err) => err == 404
                ? NotFound()
                : BadRequest(data));
        }
    }
}
