/*
 * Wraps one Permission value together with the data from its description attribute and its group's
 * attribute. The constructor reads both attributes once, so callers can use the ids, names and
 * description without reflecting again.
 */
using System;
using Lorvomex.Detal.Server.Shared.Attributes;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Client.Auth.Abstractions;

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
        var permAttr = permission.GetAttribute<PermissionDescriptionAttribute>();
        // The group attribute is read from the enum value stored in the permission's own
        // attribute, so it can only be reached through that first lookup.
        var groupAttr = permAttr.Group.GetAttribute<PermissionGroupDescriptionAttribute>();
        Permission = permission;
        PermissionGuid = permAttr.Guid;
        PermissionName = permAttr.Name;
        PermissionDescription = permAttr.Description;
        Group = permAttr.Group;
        GroupGuid = groupAttr.Guid;
        GroupName = groupAttr.Name;
    }
}
