/*
 * Plain data holder for one sale price type row, carrying its kind as an enum and an active flag.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Common.Data
{
    public class RetrieveAllSalePriceTypesQueryDto
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public LorvomexEnums.PriceKind PriceKind { get; set; }
        public bool Active { get; set; }
    }
}
