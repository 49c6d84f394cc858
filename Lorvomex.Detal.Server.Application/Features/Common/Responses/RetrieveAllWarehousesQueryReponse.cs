/*
 * Returns warehouses as a list that is never null, with each item exposing its id through IHasId
 * along with a code and a name.
 */
using Lorvomex.Detal.Server.Shared.Interfaces;
using System.Collections.Generic;

namespace Lorvomex.Detal.Server.Application.Features.Common.Responses;
public class RetrieveAllWarehousesQueryReponse
{
    public IReadOnlyList<Warehouse> Warehouses { get; }
    public RetrieveAllWarehousesQueryReponse(IReadOnlyList<Warehouse> warehouses)
    {
        Warehouses = warehouses ?? [];
    }
    public class Warehouse : IHasId
    {
        public int Id { get; init; }
        public string Code { get; init; }
        public string Name { get; init; }

        /// <summary>
        /// Displays as the bracketed code followed by the name, for example "[M1] Central".
        /// </summary>
        public override string ToString() => '[' + Code + "] " + Name;
    }
}
