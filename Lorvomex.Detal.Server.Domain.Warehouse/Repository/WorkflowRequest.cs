using Lorvomex.Detal.Server.Shared;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository
{
    /// <summary>
    /// Żądanie workflow
    /// </summary>
    /// <param name="DocumentId">Id dokumentu</param>
    /// <param name="UserId">Id użytkownika</param>
    /// <param name="BaseDocumentId">Id dokumentu bazowego</param>
    /// <param name="BindToken">Token formularza</param>
    public record WorkflowRequest(int DocumentId, int UserId, int? BaseDocumentId, string BindToken);
}
