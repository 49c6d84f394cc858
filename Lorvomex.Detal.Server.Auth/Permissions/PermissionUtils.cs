/*
 * Keeps an in-memory permission registry that Map fills from a pair of group and permission enums.
 * Each permission value goes into a flat denormalized list and into the group named by its
 * description attribute. The lookup methods read the flat list, so Map must run before them, or
 * they return empty results or defaults.
 */
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Collections.Concurrent;
using Lorvomex.Detal.Server.Shared.Attributes;
using Lorvomex.Detal.Server.Shared.Utilty;

namespace Lorvomex.Detal.Server.Auth.Permissions
{
    public class PermissionUtils : IPermissionUtils
    {
        private readonly ConcurrentDictionary<PermissionGroup, List<Permission>> groupedPermissions;
        private readonly List<PermissionDenormalized> denormalized;

        public PermissionUtils()
        {
            groupedPermissions = new ConcurrentDictionary<PermissionGroup, List<Permission>>();
            denormalized = new List<PermissionDenormalized>();
        }

        public void Map<TGroup, TPerm>() where TGroup : struct, Enum where TPerm : struct, Enum
        {
            var groups = Enum.GetValues<TGroup>().ToList();
            // Both enums are converted to Permission and PermissionGroup by boxing and casting, so
            // the generic arguments only decide which values get registered.
            var permissions = Enum.GetValues<TPerm>().ToList().ConvertAll(x => (Permission)(object)x);

            foreach (var perm in permissions)
            {
                // Added on every call, so mapping the same enum twice gives duplicate entries in
                // AllPermissions.
                denormalized.Add(new PermissionDenormalized(perm));

                var permGroups = groups.ConvertAll(x => (PermissionGroup)(object)x);
                foreach (var g in permGroups)
                {
                    var attribute = perm.GetAttribute<PermissionDescriptionAttribute>();

                    // A permission whose attribute group matches none of TGroup's values stays in
                    // the flat list but joins no group.
                    if (attribute.Group == g)
                    {
                        // The first permission in a group creates its list; later ones are
                        // appended to that existing list.
                        groupedPermissions.AddOrUpdate(g, group => new List<Permission> { perm }, (
                            group, list) =>
                        {
                            list.Add(perm);
                            return list;
                        });
                    }
                }
            }
        }

        public IReadOnlyList<PermissionDenormalized> AllPermissionsInGroup(PermissionGroup group)
        {
            return this.denormalized.Where(x => x.Group == group).ToList();
        }

        public IReadOnlyList<PermissionDenormalized> AllPermissions()
        {
            // Returns the stored list itself, in the order Map added the entries.
            return this.denormalized;
        }

        public PermissionDenormalized Permission(Guid guid)
        {
            // Returns the first match, or the type's default when no mapped permission has this
            // Guid.
            return this.denormalized.FirstOrDefault(x => x.PermissionGuid == guid);
        }

        public string CreateCode(Permission permission)
        {
            // Prefixes the enum member's name: a member named Sales gives "POS_Sales".
            return $"POS_{permission}";
        }
    }
}
