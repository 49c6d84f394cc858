/*
 * Returns the sale price types as a list that is never null. Each SalePriceType is keyed by a
 * LorvomexEnums.SalePriceType value rather than an int, and also carries its price kind, name and
 * active flag.
 */
using Lorvomex.Detal.Server.Shared.Interfaces;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Collections.Generic;

namespace Lorvomex.Detal.Server.Application.Features.Common.Responses;
public class RetrieveAllSalePriceTypesQueryResponse
{
    public IReadOnlyList<SalePriceType> SalePriceTypes { get; }
    public RetrieveAllSalePriceTypesQueryResponse(IReadOnlyList<SalePriceType> salePriceTypes)
    {
        SalePriceTypes = salePriceTypes ?? [];
    }
    public class SalePriceType
    {
        /// <summary>
        /// The id is an enum value, not an int, and the class does not implement IHasId.
        /// </summary>
        public LorvomexEnums.SalePriceType Id { get; init; }
        public LorvomexEnums.PriceKind Kind { get; init; }
        public string Name { get; init; }
        public bool Active { get; init; }
    }
}
