/*
 * Exposes invoices over HTTP. Each action builds a MediatR request, awaits mediator.Send, and
 * passes the result to ResolveResult together with a success handler and an error handler. The
 * error handler maps the error code to an HTTP response. The controller holds no state besides the
 * injected mediator, and the class-level JwtAuthorize attribute applies to all three actions.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.WebApi.Extensions;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.WebApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [JwtAuthorize]
    public class InvoicesController(IMediator mediator) : ControllerBase
    {
        private readonly IMediator mediator = mediator;

        [HttpGet]
        [Route("{id:int}")]
        public async Task<IActionResult> GetInvoice(int id) =>
            this.ResolveResult(
                await mediator.Send(new RetrieveSaleByIdQuery(id)),
                data => Ok(data),
                (data, err) => err switch
                {
                    404 => NotFound(data),
                    _ => BadRequest(data)
                }
            );

        /// <summary>
        /// On success the new invoice's Id becomes the id route value for GetInvoice. An Id of 42
        /// therefore yields 201 Created with Location api/Invoices/42 and the response as the body.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> PostInvoice([FromBody] IssueInvoiceCommand receipt) =>
            this.ResolveResult(
                await mediator.Send(receipt),
                (IssueInvoiceCommandResponse data) => CreatedAtAction(nameof(GetInvoice), new { data.Id }, data),
                (data, err) => err switch
                {
                    401 => Unauthorized(data),
                    ErrorCode.INVOICE_NEW_EMPTY_FAILED or ErrorCode.INVOICE_ADD_BUFFER_FAILED => UnprocessableEntity(data),
                    ErrorCode.INVOICE_OBJECT_NOT_FOUND => this.Gone(data),
                    _ => BadRequest(data)
                }
            );

        /// <summary>
        /// The record with-expression replaces any Id sent in the body with the route id. A body Id
        /// of 7 on route 5 sends the command with Id 5.
        /// </summary>
        [HttpPatch("{id:int}/Fiscalize")]
        public async Task<IActionResult> Fiscalize(int id, [FromBody] FiscalizeInvoiceCommand command) =>
            this.ResolveResult(
                await mediator.Send(command with { Id = id }),
                NoContent,
                (data, err) =>
                {
                    return err switch
                    {
                        404 => NotFound(data),
                        ErrorCode.INVOICE_ALREADY_FISCALIZED => BadRequest(data),
                        _ => BadRequest(data)
                    };
                }
            );
    }
}
