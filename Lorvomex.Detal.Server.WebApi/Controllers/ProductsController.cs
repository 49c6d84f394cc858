/*
 * Maps read-only product endpoints, all under JWT authorization, onto MediatR queries: each action
 * builds a query from route or query-string values, awaits mediator.Send, and hands the result to
 * ResolveResult with a success mapper that returns Ok. The single-item, attachment and barcode
 * lookups also pass a failure mapper that turns error code 404 into NotFound and any other code
 * into BadRequest, both carrying the payload. The listing, filtering, quick-sale, gift-card and
 * change actions pass only the success mapper, so their failures are left to ResolveResult's own
 * handling. The controller keeps no state beyond the injected mediator.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.WebApi.Extensions;

namespace Lorvomex.Detal.Server.WebApi.Controllers
{
    [Route("api/[controller]")]
    [JwtAuthorize]
    [ApiController]
    public class ProductsController : ControllerBase
    {
        private readonly IMediator mediator;

        public ProductsController(IMediator mediator)
        {
            this.mediator = mediator;
        }

        // GET: api/Products
        [HttpGet]
        public async Task<IActionResult> Get()
        {
            return this.ResolveResult(
                await mediator.Send(new RetrieveAllProductsQuery()),
                data => Ok(data));
        }

        // GET: api/Products/5
        [HttpGet]
        [Route("{id:int}")]
        public async Task<IActionResult> Get(int id)
        {
            // The {id:int} constraint means a non-integer segment such as api/Products/abc never
            // reaches this action, because routing rejects it before any query is sent.
            return this.ResolveResult(
                await mediator.Send(new RetrieveProductByIdQuery(id)),
                data => Ok(data),
            (data, err) => err == 404
                ? NotFound(data)
                : BadRequest(data));
        }

        // GET: api/Products/5/WithAttachments
        [HttpGet]
        [Route("{id:int}/WithAttachments")]
        public async Task<IActionResult> GetWithAttachments(int id)
        {
            return this.ResolveResult(
                await mediator.Send(new RetrieveProductWithAttachmentByIdQuery(
                    id)),
                data => Ok(data),
            (data, err) => err == 404
                ? NotFound(data)
                : BadRequest(data));
        }

        /// <summary>
        /// Both segments must be integers; for example api/Products/3/Attachments/7 sends
        /// RetrieveProductAttachmentsByIdQuery(3, 7), with the product id first.
        /// </summary>
        [HttpGet]
        [Route("{productId:int}/Attachments/{attachmentId:int}")]
        public async Task<IActionResult> GetAttachment(int productId, int attachmentId)
        {
            return this.ResolveResult(
                await mediator.Send(new RetrieveProductAttachmentsByIdQuery(productId, attachmentId)),
                data => Ok(data),
            (data, err) => err == 404
                ? NotFound(data)
                : BadRequest(data));
        }

        /// <summary>
        /// The length(4,14) constraint admits only barcodes of 4 to 14 characters, so a 3- or
        /// 15-character segment fails routing and the query is never sent.
        /// </summary>
        [HttpGet]
        [Route("ByBarcode/{barcode:length(4,14)}")]
        public async Task<IActionResult> GetByBarcode(string barcode)
        {
            return this.ResolveResult(
                await mediator.Send(new RetrieveProductsByBarcodeQuery(
                    barcode)),
                (data) => Ok(data),
                (data, err) => err == 404
                    ? NotFound(data)
                    : BadRequest(data));
        }

        [HttpGet]
        [Route("ByGroup/{group:int}")]
        public async Task<IActionResult> GetByGroup(int group)
        {
            return this.ResolveResult(
                await mediator.Send(new RetrieveProductsByGroupQuery(group)),
                (data) => Ok(data));
        }

        /// <summary>
        /// All filters are read from the query string, and the nullable ones arrive as null when
        /// omitted. The query takes searchingPhrase second, ahead of the price bounds, which
        /// differs from the order of this action's parameters.
        /// </summary>
        [HttpGet]
        [Route("ByGroupAndFilters")]
        public async Task<IActionResult> GetByGroupAndFilters([FromQuery] int group, [FromQuery] decimal? minPriceFilter, [FromQuery] decimal? maxPriceFilter, [FromQuery] string? searchingPhrase, [FromQuery] int? sorting, [FromQuery] bool outOfStockProduct)
        {
            return this.ResolveResult(
                await mediator.Send(new RetrieveProductsByGroupAndFiltersQuery(group, searchingPhrase, minPriceFilter, maxPriceFilter, sorting, outOfStockProduct)),
                (data) => Ok(data));
        }

        [HttpGet]
        [Route("BySearchingPhrase")]
        public async Task<IActionResult> GetBySearchingPhrase([FromQuery] string searchingPhrase)
        {
            return this.ResolveResult(
                await mediator.Send(new RetrieveProductsBySearchingPhraseQuery(
                    searchingPhrase)),
                (data) => Ok(data));
        }

        /// <summary>
        /// Uses the same filter set as ByGroupAndFilters without the group, and forwards the
        /// arguments to the query in the order they are declared here.
        /// </summary>
        [HttpGet]
        [Route("BySearchingPhraseAndFilters")]
        public async Task<IActionResult> GetBySearchingPhraseAndFilters([FromQuery] string searchingPhrase, [FromQuery] decimal? minPriceFilter, [FromQuery] decimal? maxPriceFilter, [FromQuery] int? sorting, [FromQuery] bool outOfStockProduct)
        {
            return this.ResolveResult(
                await mediator.Send(new RetrieveProductsBySearchingPhraseAndFiltersQuery(searchingPhrase, minPriceFilter, maxPriceFilter, sorting, outOfStockProduct)),
                (data) => Ok(data));
        }

        [HttpGet]
        [Route("QuickSale")]
        public async Task<IActionResult> GetForQuickSale()
        {
            return this.ResolveResult(
                await mediator.Send(new RetrieveProductsForQucikSaleQuery()),
                (data) => Ok(data));
        }

        [HttpGet]
        [Route("GiftCards")]
        public async Task<IActionResult> GetGiftCards()
        {
            return this.ResolveResult(
                await mediator.Send(new RetrieveAllGiftCardsQuery()),
                (data) => Ok(data));
        }

        /// <summary>
        /// The datetime constraint accepts only a segment that parses as a DateTime, and the parsed
        /// value is passed unchanged to RetrieveChangedProductsQuery.
        /// </summary>
        [HttpGet]
        [Route("Changes/{after:datetime}")]
        public async Task<IActionResult> GetChanges(DateTime after)
        {
            return this.ResolveResult(
                await mediator.Send(new RetrieveChangedProductsQuery(after)),
                (data) => Ok(data));
        }
    }
}
