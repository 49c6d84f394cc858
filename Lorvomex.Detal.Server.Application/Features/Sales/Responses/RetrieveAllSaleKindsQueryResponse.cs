/*
 * Returns sale kinds as IHasId items with a Name. A null list becomes an empty List, and each Kind
 * formats as its Name.
 */
using Lorvomex.Detal.Server.Shared.Interfaces;

namespace Lorvomex.Detal.Server.Application.Features.Sales.Responses;

public class RetrieveAllSaleKindsQueryResponse
{
    public IReadOnlyList<Kind> Kinds { get; }

    public RetrieveAllSaleKindsQueryResponse(IReadOnlyList<Kind> kinds) 
    {
        Kinds = kinds ?? new List<Kind>();
    }

    public class Kind : IHasId
    {
        public int Id { get; init; }

        public string Name { get; init; } = null!;

        public override string ToString() => Name;
    }
}
