/*
 * Returns product stock data for one product id or for a list of ids, behind JWT authorization,
 * and both actions pass only a success callback to ResolveResult.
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
public class StocksController : ControllerBase
{
    private readonly IMediator mediator;
    public StocksController(IMediator mediator) => this.mediator = mediator;

    [HttpGet]
    [Route("Product/{id:int}")]
    public async Task<IActionResult> GetAllStocks(int id)
    {
        var data = await mediator.Send(new RetrieveProductStocksByIdQuery(id));
        return this.ResolveResult(data, Ok);
    }

    [HttpGet]
    [Route("Product")]
    public async Task<IActionResult> GetAllStocks([FromQuery] List<int> ids)
    {
        var data = await mediator.Send(new RetrieveProductStocksByIdAndWarehouseQuery(ids));
        return this.ResolveResult(data, Ok);
    }
}
