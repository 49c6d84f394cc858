/*
 * Exposes read-only GET endpoints for product groups under api/ProductGroups. Each action builds a
 * query object, sends it through the injected mediator, and passes the awaited result to
 * ResolveResult with two callbacks: one that returns 200 OK with the data and one that returns 400
 * Bad Request with it. The actions share no state beyond the mediator.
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
public class ProductGroupsController : ControllerBase
{
    private readonly IMediator mediator;

    public ProductGroupsController(IMediator mediator)
    {
        this.mediator = mediator;
    }

    [HttpGet]
    public async Task<IActionResult> Get()
    {
        var result = await mediator.Send(new RetrieveAllProductGroupsQuery());

        // ResolveResult decides from the awaited result which callback runs, and every action
        // below repeats this pattern.
        return this.ResolveResult(
            result,
            data =>
            {
                return Ok(data);
            },
            (data, _) =>
            {
                // The discard ignores the second argument that ResolveResult passes, so only the
                // data goes into the 400 body.
                return BadRequest(data);
            });
    }

    [HttpGet]
    [Route("NoPhoto")]
    public async Task<IActionResult> GetNoPhoto()
    {
        var result = await mediator.Send(new RetrieveAllProductGroupsWithoutPhotoQuery());

        return this.ResolveResult(
            result,
            data =>
            {
                return Ok(data);
            },
            (data, _) =>
            {
                return BadRequest(data);
            });
    }

    /// <summary>
    /// The int constraint means a request such as LowQualityPhoto/abc matches no route and never
    /// reaches this action, while LowQualityPhoto/5 binds id = 5.
    /// </summary>
    [HttpGet]
    [Route("LowQualityPhoto/{id:int}")]
    public async Task<IActionResult> GetLowQuality(int id)
    {
        var result = await mediator.Send(new RetrieveProductGroupByIdWithLowQualityPhotoQuery(id));

        return this.ResolveResult(
            result,
            data =>
            {
                return Ok(data);
            },
            (data, _) =>
            {
                return BadRequest(data);
            });
    }

    [HttpGet]
    [Route("MediumQualityPhoto/{id:int}")]
    public async Task<IActionResult> GetMediumQuality(int id)
    {
        var result = await mediator.Send(new RetrieveProductGroupByIdWithMediumQualityPhotoQuery(id));

        return this.ResolveResult(
            result,
            data =>
            {
                return Ok(data);
            },
            (data, _) =>
            {
                return BadRequest(data);
            });
    }
}
