/*
 * Row shape for a permission lookup: the permission's Guid and whether access is granted.
 */
namespace Lorvomex.Detal.Server.Auth.Data
{
    public class PermissionAccessDto
    {
        public Guid PermissionGuid { get; set; }
        public bool HasAccess { get; set; }
    }
}
