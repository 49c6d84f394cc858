/*
 * Result of issuing a receipt: the new document's Guid and integer Id.
 */
namespace Lorvomex.Detal.Server.Application.Features.Sales.Responses;

public record IssueReceiptCommandResponse(Guid Guid, int Id);
