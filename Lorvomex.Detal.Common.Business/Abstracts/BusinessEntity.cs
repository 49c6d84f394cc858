namespace Lorvomex.Detal.Common.Business.Abstracts;

/// <summary>
/// Contains IDs and other attributes that are common to all business entities across the entire Business ecosystem.
/// </summary>
public abstract class BusinessEntity
{
    /// <summary>
    /// Gets or sets the repository unique ID for this business entity.
    /// </summary>
    public int? Id { get; set; }

    /// <summary>
    /// Gets or sets the unique ID of the user who created this business entity.
    /// </summary>
    public int CreatedBy { get; set; }
}
