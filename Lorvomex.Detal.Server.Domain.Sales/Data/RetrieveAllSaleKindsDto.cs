/*
 * Holds a sale kind's id and name; the name defaults to empty.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Sales.Data;

public class RetrieveAllSaleKindsQueryDto
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;
}
