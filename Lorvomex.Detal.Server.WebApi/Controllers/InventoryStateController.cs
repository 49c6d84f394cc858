/*
 * Serves a product's inventory state at api/InventoryState/ByProduct/{productId} by sending a
 * query through MediatR and mapping the outcome to an HTTP response.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.WebApi.Extensions;

namespace Lorvomex.Detal.Server.WebApi.Controllers;

[Route("api/[controller]")]
[JwtAuthorize]
[ApiController]
public class InventoryStateController : ControllerBase
{
    private readonly IMediator mediator;

    public InventoryStateController(IMediator mediator)
    {
        this.mediator = mediator;
    }

    [HttpGet]
    [Route("ByProduct/{productId:int}")]
    public async Task<IActionResult> GetByProduct(int productId)
    {
        var result = await mediator.Send(new RetrieveProductInventoryStateQuery(productId));
        // Unlike the gift card actions, error code 404 maps to NotFound here; 401 still yields
        // Unauthorized and every other code yields BadRequest.
        return this.ResolveResult(
            result,
            data => Ok(data),
            (data, err) => err switch
            {
                401 => Unauthorized(data),
                404 => NotFound(data),
                _ => BadRequest(data),
            }
        );
    }
}
