/*
 * Port that asynchronously builds a Position from incoming PositionData.
 */
using Lorvomex.Detal.Server.Domain.Sales.Business;

namespace Lorvomex.Detal.Server.Domain.Sales.Ports
{
    public interface ISalePositionFactory
    {
        Task<Position> CreateForSaleDocument(PositionData position);
    }
}
