/*
 * Serves GET api/ProductKinds by sending a query for all product kinds through the mediator and
 * returning a successful result as 200 OK.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Auth;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.WebApi.Extensions;

namespace Lorvomex.Detal.Server.WebApi.Controllers;

[Route("api/[controller]")]
[JwtAuthorize]
[ApiController]
public class ProductKindsController : ControllerBase
{
    private readonly IMediator mediator;

    public ProductKindsController(IMediator mediator)
    {
        this.mediator = mediator;
    }

    [HttpGet]
    public async Task<IActionResult> Get()
    {
        var result = await mediator.Send(new RetrieveAllProductKindsQuery());

        // Only the success callback is given here, so ResolveResult alone decides how any other
        // outcome becomes a response.
        return this.ResolveResult(
            result,
            data =>
            {
                return Ok(data);
            });
    }
}
