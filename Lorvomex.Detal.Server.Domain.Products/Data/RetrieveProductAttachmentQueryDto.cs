/*
 * Shape of a product attachment listing row, which has an IsPhoto flag and Photo bytes in place of
 * file content.
 */
namespace Lorvomex.Detal.Server.Domain.Products.Data;

public class RetrieveProductAttachmentQueryDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string FullName { get; set; }
    public string Description { get; set; }
    public string Extension { get; set; }
    public decimal FileSize { get; set; }
    public bool IsPhoto { get; set; }
    public byte[] Photo { get; set; }
}
