/*
 * Result of issuing a warehouse document: its numeric Id and its document number.
 */
namespace Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Commands;

public record IssueWarehouseDocumentCommandResponse(int Id, string DocumentNumber);
