/*
 * Exposes a POST endpoint that issues a warehouse document. The JSON body is bound to an
 * IssueWarehouseDocumentCommand and sent through MediatR. ControllerBaseExt.ResolveResult then
 * turns the wrapped result into an HTTP response. Success yields 201 Created, and each failure is
 * mapped from its error code to 400, 401, 403, 409 or 422. JwtAuthorize sits on the class, so it
 * covers the action.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Commands;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.WebApi.Extensions;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.WebApi.Controllers;

/// <summary>
/// API controller do magazynu.
/// </summary>
[Route("api/[controller]")]
[JwtAuthorize]
[ApiController]
public class WarehouseDocumentsController(IMediator mediator) : ControllerBase
{
    private readonly IMediator _mediator = mediator;

    /// <summary>
    /// Wydaje dokument magazynowy.
    /// </summary>
    /// <remarks>
    /// Wzorzec tworzenia: 
    /// 
    ///    POST /api/WarehouseDocuments
    ///    {        
    ///        "recordId": 1001,
    ///        "documentType": 65,
    ///        "warehouseId": 1,
    ///        "priceType": 2,
    ///        "saleDate": 2025-01-01,
    ///        "contractor": null,
    ///        "remarks": "Comment",
    ///        "paymentType": "GOTÓWKA",
    ///        "items": 
    ///            [
    ///                {
    ///                    "productId": "P001",
    ///                    "quantity": 20,
    ///                    "totalNetValue": 0,
    ///                    "totalValue": 0,
    ///                    "remarks": "",
    ///                    "vatRateId": 0,
    ///                    "batches": [],
    ///                }
    ///            ],
    ///        "printCopy": null
    ///    }
    /// </remarks>                
    [HttpPost]
    public async Task<IActionResult> Post([FromBody] IssueWarehouseDocumentCommand command)
    {
        // The handler's answer comes back as an IResult, which carries either the issued
        // document's data or an error code for the second delegate below.
        IResult<IssueWarehouseDocumentCommandResponse> response = await _mediator.Send(command);

        // The first delegate builds the success response with a Location path built from data.Id,
        // so Id 1001 gives /api/WarehouseDocuments/1001. The second delegate receives the payload
        // and the numeric error code.
        return ControllerBaseExt.ResolveResult<IssueWarehouseDocumentCommandResponse>(
            this,
            response,
            (data) => Created($"/api/WarehouseDocuments/{data.Id}", data),
            (data, error) =>
            {
                // Arms are tested top to bottom, so literal 400 and 401 win over any ErrorCode
                // that shares their value. Insufficient stock and a failed issue both become 409
                // Conflict, DISABLED becomes 403, and invalid configuration becomes 422. Any other
                // code falls back to 400.
                return error switch
                {
                    400 => BadRequest(data),
                    401 => Unauthorized(data),
                    var exceptionCode when exceptionCode == ErrorCode.WAREHOUSE_DOCUMENT_INSUFFICIENT_STOCK || exceptionCode == ErrorCode.WAREHOUSE_DOCUMENT_ISSUE_FAILED => Conflict(data),
                    var exceptionCode when exceptionCode == ErrorCode.WAREHOUSE_DOCUMENT_DISABLED => StatusCode(403, data),
                    var exceptionCode when exceptionCode == ErrorCode.WAREHOUSE_DOCUMENT_CONFIGURATION_INVALID => UnprocessableEntity(data),
                    _ => BadRequest(data)
                };
            }
        );
    }
}
