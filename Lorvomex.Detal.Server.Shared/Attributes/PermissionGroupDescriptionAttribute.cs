/*
 * Marks a single field with a permission group's Guid, parsed from text, and its name. The owner
 * defaults to "HMF" when omitted.
 */
namespace Lorvomex.Detal.Server.Shared.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class PermissionGroupDescriptionAttribute : Attribute
    {
        public Guid Guid { get; }

        public string Name { get; }

        public string Owner { get; }

        public PermissionGroupDescriptionAttribute(string guid, string name, string owner = "HMF")
        {
            Guid = new Guid(guid);
            Name = name;
            Owner = owner;
        }
    }
}
