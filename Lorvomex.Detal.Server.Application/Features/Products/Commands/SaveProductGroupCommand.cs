/*
 * MediatR command that carries every field of a product group for one save, and its reply is an
 * IResult. Only ElementId marks whether the save is an insert or an update: Insert passes null,
 * Update passes the given value, and IsNew reads that back. Every property is set once from the
 * primary constructor and has no setter.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Products.Commands;

public class SaveProductGroupCommand(
    int? elementId,
    string name,
    string description,
    byte[] photo,
    byte[] smallPhoto,
    int order,
    bool isActive
)
    : IRequest<IResult>
{
    /// <summary>
    /// The id parameter is nullable, so Update(null, ...) builds a command whose IsNew is true,
    /// just like Insert.
    /// </summary>
    public static SaveProductGroupCommand Update(
        int? elementId,
        string name,
        string description,
        byte[] photo,
        byte[] smallPhoto,
        int order,
        bool isActive
    ) =>
        new(
            elementId,
            name,
            description,
            photo,
            smallPhoto,
            order,
            isActive
        );

    public static SaveProductGroupCommand Insert(
        string name,
        string description,
        byte[] photo,
        byte[] smallPhoto,
        int order,
        bool isActive
    ) =>
        new
        (
            null,
            name,
            description,
            photo,
            smallPhoto,
            order,
            isActive
        );

    public int? ElementId { get; } = elementId;
    public int Order { get; } = order;
    public bool IsActive { get; } = isActive;
    public string Name { get; } = name;
    public string Description { get; } = description;
    public byte[] Photo { get; } = photo;
    public byte[] SmallPhoto { get; } = smallPhoto;
    /// <summary>
    /// True exactly when ElementId is null. For example, Insert(...) gives true and Update(5, ...)
    /// gives false.
    /// </summary>
    public bool IsNew => !ElementId.HasValue;
}
