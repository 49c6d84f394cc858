/*
 * Flattens a Permission enum value into the Guid, name and description from its
 * PermissionDescriptionAttribute, plus its group's Guid and name.
 */
using Lorvomex.Detal.Server.Shared.Attributes;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Auth.Abstractions;

public class PermissionDenormalized
{
    public Permission Permission { get; }

    public Guid PermissionGuid { get; }

    public string PermissionName { get; }

    public string PermissionDescription { get; }

    public PermissionGroup Group { get; }

    public Guid GroupGuid { get; }

    public string GroupName { get; }

    public PermissionDenormalized(Permission permission)
    {
        var permissionAttribute = permission.GetAttribute<PermissionDescriptionAttribute>();
        // The group is not passed in but read from the permission's own attribute, and that group
        // value's attribute supplies GroupGuid and GroupName.
        var groupAttribute = permissionAttribute.Group.GetAttribute<PermissionGroupDescriptionAttribute>();
            
        Permission = permission;
        PermissionGuid = permissionAttribute.Guid;
        PermissionName = permissionAttribute.Name;
        PermissionDescription = permissionAttribute.Description;
        
        Group = permissionAttribute.Group;
        GroupGuid = groupAttribute.Guid;
        GroupName = groupAttribute.Name;
    }
}
