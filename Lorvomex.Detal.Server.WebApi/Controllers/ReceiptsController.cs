using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.WebApi.Extensions;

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
            return this.ResolveResult(await mediator.Send(receipt),
                (data) => Accepted(data),
                (data, err) => err switch
                {
                    80404 => this.Gone(data),
                    401 => Unauthorized(data),
                    80400 or 81400 => UnprocessableEntity(data),
                    _ => BadRequest(data)
                });
        }
    }
}
