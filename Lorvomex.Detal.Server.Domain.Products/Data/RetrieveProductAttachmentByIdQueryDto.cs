/*
 * Shape of one product attachment fetched by id, including its raw Content bytes and a decimal
 * FileSize.
 */
namespace Lorvomex.Detal.Server.Domain.Products.Data;

public class RetrieveProductAttachmentByIdQueryDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string FullName { get; set; }
    public string Description { get; set; }
    public string Extension { get; set; }
    public decimal FileSize { get; set; }
    public byte[] Content { get; set; }
}
