/*
 * Returns sale catalogs as IHasId items carrying an Id and a Name.
 */
using Lorvomex.Detal.Server.Shared.Interfaces;

namespace Lorvomex.Detal.Server.Application.Features.Sales.Responses;

public class RetrieveAllSaleCatalogsQueryResponse
{
    public IReadOnlyList<Catalog> Catalogs { get; }

    public RetrieveAllSaleCatalogsQueryResponse(IReadOnlyList<Catalog> catalogs) 
    {
        // Null input becomes an empty List, so Catalogs is never null.
        Catalogs = catalogs ?? new List<Catalog>();
    }

    public class Catalog : IHasId
    {
        public int Id { get; init; }

        public string Name { get; init; } = null!;

        /// <summary>
        /// Formatting a catalog as text yields its Name.
        /// </summary>
        public override string ToString() => Name;
    }
}
