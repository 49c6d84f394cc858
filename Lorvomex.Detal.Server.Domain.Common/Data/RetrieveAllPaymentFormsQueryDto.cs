/*
 * Carries one payment form row as a query result: its id, its name and a whole number of days.
 */
namespace Lorvomex.Detal.Server.Domain.Common.Data;

public class RetrieveAllPaymentFormsQueryDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int Days { get; set; }
}
