/*
 * Lists all VAT rates to JWT-authorized callers through one GET action.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.WebApi.Extensions;

namespace Lorvomex.Detal.Server.WebApi.Controllers;

[Route("api/[controller]")]
[JwtAuthorize]
[ApiController]
public class VatRatesController : ControllerBase
{
    private readonly IMediator mediator;

    public VatRatesController(IMediator mediator) => this.mediator = mediator;

    [HttpGet]
    public async Task<IActionResult> Get()
    {
        var data = await mediator.Send(new RetrieveAllVatRatesQuery());
        // The lambda's first parameter is the error, not the outer data. Every failure returns 400
        // with that error as the body and ignores the status code.
        return this.ResolveResult(data, Ok, (data, _) => BadRequest(data));
    }
}
