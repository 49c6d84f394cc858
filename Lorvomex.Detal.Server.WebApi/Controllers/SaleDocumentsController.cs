/*
 * Exposes sale documents over HTTP: fetching one or all, a filtered search, correction reasons,
 * issuing a correction and the checks around it. Each action builds a MediatR request, sends it
 * and passes the result to ResolveResult together with a callback that turns the error and its
 * status code into an HTTP response. The controller keeps no state beyond the mediator, so its
 * actions can be called in any order.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.WebApi.Extensions;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.WebApi.Controllers;

/// <summary>
/// JwtAuthorize on the class applies to every action below.
/// </summary>
[Route("api/[controller]")]
[JwtAuthorize]
[ApiController]
public class SaleDocumentsController : ControllerBase
{
    private readonly IMediator mediator;
    public SaleDocumentsController(IMediator mediator) => this.mediator = mediator;

    [HttpGet]
    [Route("{id:int}")]
    public async Task<IActionResult> Get(int id)
    {
        var data = await mediator.Send(new RetrieveSaleByIdQuery(id));
        // A 404 returns NotFound with the error as its body, and any other failure code becomes
        // 400.
        return this.ResolveResult(data, Ok, (error, statusCode) => statusCode == 404
            ? NotFound(error) : BadRequest(error));
    }

    [HttpGet]
    public async Task<IActionResult> Get()
    {
        var data = await mediator.Send(new RetrieveAllSaleDocumentsQuery());
        return this.ResolveResult(data, Ok, (error, statusCode) => statusCode == 404
            ? NotFound(error) : BadRequest(error));
    }

    [HttpGet]
    [Route("ByFilters")]
    public async Task<IActionResult> GetByFilters
    (
        [FromQuery]string? searchingPhrase,
        [FromQuery]int? sorting,
        [FromQuery] decimal? minValue,
        [FromQuery] decimal? maxValue,
        [FromQuery] DateTime? minDate,
        [FromQuery] DateTime? maxDate
    )
    {
        // All six filters are optional query values and reach the query as given, null when
        // absent.
        var data = await mediator.Send(new RetrieveAllSaleDocumentsByFiltersQuery(
            searchingPhrase, sorting, minValue, maxValue, minDate, maxDate));
        // Unlike the by-id and list actions, a 404 here returns an empty NotFound body and drops
        // the error.
        return this.ResolveResult(data, Ok, (error, statusCode) => statusCode == 404 
            ? NotFound() : BadRequest(error));
    }

    [HttpGet]
    [Route("CorrectionReasons")]
    public async Task<IActionResult> GetCorrectionReasons()
    {
        var data = await mediator.Send(new RetrieveAllCorrectionReasonQuery());
        return this.ResolveResult(data, Ok, (error, statusCode) => statusCode == 404
            ? NotFound() : BadRequest(error));
    }

    [HttpPost]
    [Route("Correction")]
    public async Task<IActionResult> MakeCorrection(IssueSaleDocumentCorrectionCommand command)
    {
        // The command is bound from the request body and sent unchanged.
        var data = await mediator.Send(command);
        return this.ResolveResult(data, Ok, (error, statusCode) => statusCode == 404
               ? NotFound() : BadRequest(error));
    }

    [HttpGet]
    [Route("VerificationInfo")]
    public async Task<IActionResult> GetVerificationInfo([FromQuery] int id, [FromQuery] bool hasOnlyServicePositions)
    {
        var data = await mediator.Send(new RetrieveVerificationInfoForSaleDocumentCorrectionQuery(id, hasOnlyServicePositions));
        return this.ResolveResult(data, Ok, (error, statusCode) => statusCode == 404
            ? NotFound() : BadRequest(error));
    }

    [HttpPost]
    [Route("Correction/VerifyWithdrawal")]
    public async Task<IActionResult> VerifyCorrectionWithdrawal([FromBody] VerifySaleDocumentCorrectionWithdrawalQuery query)
    {
        var data = await mediator.Send(query);

        // Success answers an empty 200 instead of returning the result. A 401 maps to
        // Unauthorized, the two withdrawal error codes map to 409 Conflict, and anything else
        // becomes 400.
        return this.ResolveResult(data, () => Ok(), (error, statusCode) => statusCode switch
        {
            401 => Unauthorized(error),
            ErrorCode.WITHDRAWAL_IN_MINUS or ErrorCode.WITHDRAWAL_EXCEED_LIMIT => Conflict(error),
            _ => BadRequest(error)
        });
    }
}
