/*
 * Returns sale markers as IHasId items with a Name, which ToString returns.
 */
using Lorvomex.Detal.Server.Shared.Interfaces;

namespace Lorvomex.Detal.Server.Application.Features.Sales.Responses;

public class RetrieveAllSaleMarkersQueryResponse
{
    public IReadOnlyList<Marker> Markers { get; }

    public RetrieveAllSaleMarkersQueryResponse(IReadOnlyList<Marker> markers) 
    {
        // Null input becomes an empty List, so Markers is never null.
        Markers = markers ?? new List<Marker>();
    }

    public class Marker : IHasId
    {
        public int Id { get; init; }

        public string Name { get; init; } = null!;

        public override string ToString() => Name;
    }
}
