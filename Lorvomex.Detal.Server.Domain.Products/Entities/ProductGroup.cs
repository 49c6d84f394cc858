/*
 * Product group entity that adds an element id, a full photo, a downscaled copy and a stamp for
 * that copy.
 */
using Lorvomex.Detal.DataAccess.Abstractions;

namespace Lorvomex.Detal.Server.Domain.Products.Entities;

public class ProductGroup : DefaultEntity
{
    public int ElementId { get; set; }
    public byte[]? Photo { get; set; }
    public byte[]? SmallPhoto { get; set; }
    public Guid? PhotoStamp { get; set; }
}
