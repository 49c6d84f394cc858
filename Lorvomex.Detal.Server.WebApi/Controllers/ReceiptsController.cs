/*
 * Accepts a receipt-issuing command as the JSON body, sends it through MediatR, and returns 202
 * Accepted with the payload on success, while the error code selects the failure response.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.WebApi.Extensions;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.WebApi.Controllers
{
    [Route("api/[controller]")]
    [JwtAuthorize]
    [ApiController]
    public class ReceiptsController : ControllerBase
    {
        private readonly IMediator mediator;

        public ReceiptsController(IMediator mediator)
        {
            this.mediator = mediator;
        }

        [HttpPost]
        public async Task<IActionResult> PostReceipt([FromBody] IssueReceiptCommand receipt)
        {
            // A RECEIPT_OBJECT_NOT_FOUND code maps to Gone and 401 maps to Unauthorized. Either of
            // the two receipt failure codes maps to UnprocessableEntity, and any other code falls
            // back to BadRequest.
            return this.ResolveResult(await mediator.Send(receipt),
                (data) => Accepted(data),
                (data, err) => err switch
                {
                    ErrorCode.RECEIPT_OBJECT_NOT_FOUND => this.Gone(data),
                    401 => Unauthorized(data),
                    ErrorCode.RECEIPT_NEW_EMPTY_FAILED or ErrorCode.RECEIPT_ADD_BUFFER_FAILED => UnprocessableEntity(data),
                    _ => BadRequest(data)
                });
        }
    }
}
