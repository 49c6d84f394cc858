/*
 * Pairs a Permission value with a user's access flag and keeps that permission's Guid for lookups
 * by id.
 */
using Lorvomex.Detal.Server.Shared.Attributes;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System;

namespace Lorvomex.Detal.Server.Auth.Abstractions
{
    public class AppUserPermission
    {
        public Permission Permission { get; }
        public Guid Guid { get; }
        public bool HasAccess { get; }

        public AppUserPermission(Permission permission, bool hasAccess)
        {
            Permission = permission;
            HasAccess = hasAccess;
            // Read once from the enum member's description attribute; the properties are get-only,
            // so it stays fixed for the object's lifetime.
            Guid = permission.GetAttribute<PermissionDescriptionAttribute>().Guid;
        }
    }
}
