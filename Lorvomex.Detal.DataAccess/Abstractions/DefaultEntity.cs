/*
 * Base for entities: a nullable Id plus creation and modification stamps, all null until assigned.
 */
namespace Lorvomex.Detal.DataAccess.Abstractions;

public abstract class DefaultEntity
{
    public int? Id { get; set; }
    public int? CreatedBy { get; set; }
    public DateTime? CreatedAt { get; set; }
    public int? ModifiedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
}
