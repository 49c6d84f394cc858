/*
 * Exposes gift card HTTP endpoints under api/GiftCards, each forwarding one request to MediatR and
 * turning its result into an HTTP response. The balance and delete actions build their query or
 * command from route values, while the release and transaction actions take the command straight
 * from the JSON body. Every action passes the mediator result to ResolveResult along with an Ok
 * handler and an error handler. The error handler maps code 401 to Unauthorized and any other code
 * to BadRequest.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.GiftCards.Commands;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.WebApi.Extensions;

namespace Lorvomex.Detal.Server.WebApi.Controllers;

[Route("api/[controller]")]
[JwtAuthorize]
[ApiController]
public class GiftCardsController : ControllerBase
{
    private readonly IMediator mediator;

    public GiftCardsController(IMediator mediator)
    {
        this.mediator = mediator;
    }

    [HttpGet("Balance/{cardNumber}")]
    public async Task<IActionResult> GetBalance(string cardNumber)
    {
        // The query type is written fully qualified because only the Commands namespace is
        // imported at the top.
        var result = await mediator.Send(new Application.Features.GiftCards.Queries.RetrieveGiftCardBalanceQuery(cardNumber));

        return this.ResolveResult(
            result,
            data => Ok(data),
            (data, err) => err switch
            {
                401 => Unauthorized(data),
                _ => BadRequest(data),
            }
        );
    }

    [HttpPost("Release")]
    public async Task<IActionResult> PostRelease([FromBody] ReleaseGiftCardCommand command)
    {
        var result = await mediator.Send(command);

        return this.ResolveResult(
            result,
            Ok,
            (data, err) => err switch
            {
                401 => Unauthorized(data),
                _ => BadRequest(data),
            }
        );
    }

    [HttpPost("Transaction")]
    public async Task<IActionResult> PostTransaction([FromBody] AddGiftCardTransactionCommand command)
    {
        var result = await mediator.Send(command);

        return this.ResolveResult(
            result,
            Ok,
            (data, err) => err switch
            {
                401 => Unauthorized(data),
                _ => BadRequest(data),
            }
        );
    }

    /// <summary>
    /// The int route constraint stops non-numeric ids from matching this route, so such requests
    /// never reach the handler.
    /// </summary>
    [HttpDelete("Transaction/{giftCardTransactionId:int}")]
    public async Task<IActionResult> DeleteTransaction(int giftCardTransactionId)
    {
        var result = await mediator.Send(new DeleteGiftCardTransactionCommand(giftCardTransactionId));

        return this.ResolveResult(
            result,
            Ok,
            (data, err) => err switch
            {
                401 => Unauthorized(data),
                _ => BadRequest(data),
            }
        );
    }
}
