using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.Application.Models.CacheEntities;

/// <summary>
/// AppId is nullable while ErpId is required, so groups are identified by ErpId. PhotoStamp is kept
/// beside Photo.
/// </summary>
public class ProductGroup
{
    public int? AppId { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public int ErpId { get; set; }
    public int Order { get; set; }
    public bool IsActive { get; set; }
    public Guid? PhotoStamp { get; set; }
    public byte[]? Photo { get; set; }
}

public class ProductKind
{
    public int Id { get; set; }
    public string? Name { get; set; }
}

/// <summary>
/// Converter and VolumetricConverter are decimals kept per unit. DecimalsNumber is an int, so a
/// unit with none set holds 0.
/// </summary>
public class UnitOfMeasure
{
    public int? Id { get; set; }
    public int ElementId { get; set; }
    public string? Shortcut { get; set; }
    public string? Description { get; set; }
    public bool IsActive { get; set; }
    public bool IsWeight { get; set; }
    public decimal Converter { get; set; }
    public bool IsVolumetric { get; set; }
    public decimal VolumetricConverter { get; set; }
    public int DecimalsNumber { get; set; }
}

/// <summary>
/// One entry per permission with its access flag.
/// </summary>
public class AppUserPermission
{
    public Permission Permission { get; set; }
    public bool HasAccess { get; set; }
}
