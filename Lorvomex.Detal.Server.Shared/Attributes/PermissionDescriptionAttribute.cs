/*
 * Marks a single field with a permission's Guid, name, description and group, and parses the Guid
 * from text in the constructor.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Shared.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class PermissionDescriptionAttribute : Attribute
    {
        public Guid Guid { get; }

        public string Description { get; }

        public PermissionGroup Group { get; }

        public string Name { get; }

        public PermissionDescriptionAttribute(string guid, string name, string description, PermissionGroup group)
        {
            // Malformed guid text throws here, when the attribute is instantiated through
            // reflection.
            Guid = new Guid(guid);
            Name = name;
            Description = description;
            Group = group;
        }
    }
}
