/*
 * Carries one department row, with its id, code and name, as a query result.
 */
namespace Lorvomex.Detal.Server.Domain.Common.Data;

public class RetrieveAllDepartmentsQueryDto
{
    public int Id { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
}
