/*
 * Handles cash movements and payment reports. Withdrawals and deposits are sent as MediatR
 * commands and answered with 202 Accepted on success. The two date-based reads send queries and
 * return Ok with the data. Every action passes its result through ResolveResult, which maps 401 to
 * Unauthorized and unmatched codes to BadRequest; only withdrawals add further codes.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Payments.Commands;
using Lorvomex.Detal.Server.Application.Features.Payments.Queries;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.WebApi.Extensions;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.WebApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [JwtAuthorize]
    public class PaymentsController(IMediator mediator) : ControllerBase
    {
        private readonly IMediator mediator = mediator;

        /// <summary>
        /// The success handler takes no data, so the client gets an empty 202. WITHDRAWAL_IN_MINUS
        /// and WITHDRAWAL_EXCEED_LIMIT become 409 Conflict rather than BadRequest.
        /// </summary>
        [HttpPost]
        [Route("Withdrawal")]
        public async Task<IActionResult> PostWithdrawal([FromBody] PublishWithdrawalCommand withdrawal) =>
            this.ResolveResult(
                await mediator.Send(withdrawal),
                () => Accepted(),
                (data, err) => err switch
                {
                    401 => Unauthorized(data),
                    ErrorCode.WITHDRAWAL_IN_MINUS or ErrorCode.WITHDRAWAL_EXCEED_LIMIT => Conflict(data),
                    _ => BadRequest(data)
                }
            );

        [HttpPost]
        [Route("Deposit")]
        public async Task<IActionResult> PostDeposit([FromBody] PublishDepositCommand deposit) =>
            this.ResolveResult(
                await mediator.Send(deposit),
                () => Accepted(),
                (data, err) => err switch
                {
                    401 => Unauthorized(data),
                    _ => BadRequest(data)
                }
            );

        /// <summary>
        /// The literal CashBalance segment keeps this route apart from the plain date route below.
        /// The datetime constraint only matches segments that parse as dates, so
        /// api/Payments/CashBalance/abc matches neither action.
        /// </summary>
        [HttpGet]
        [Route("CashBalance/{date:datetime}")]
        public async Task<IActionResult> GetCashBalance(DateTime date) =>
            this.ResolveResult(
                await mediator.Send(new RetrieveCashBalanceByDateQuery(date)),
                data => Ok(data),
                (data, err) => err switch
                {
                    401 => Unauthorized(data),
                    _ => BadRequest(data)
                }
            );

        [HttpGet]
        [Route("{date:datetime}")]
        public async Task<IActionResult> Get(DateTime date) =>
            this.ResolveResult(
                await mediator.Send(new RetrievePaymentsByDateQuery(date)),
                data => Ok(data),
                (data, err) => err switch
                {
                    401 => Unauthorized(data),
                    _ => BadRequest(data)
                }
            );
    }
}
