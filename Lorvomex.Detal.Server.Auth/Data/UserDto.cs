/*
 * A flat user record with ids, name, status flags, personal names, credential hashes and security
 * stamp. AppId and UserName may be null; the other fields are plain values.
 */
using Lorvomex.Detal.Server.Shared;
using Lorvomex.Detal.Server.Shared.Utilty;

namespace Lorvomex.Detal.Server.Auth.Data
{
    public class UserDto
    {
        public int? AppId { get; set; }
        public int UserId { get; set; }
        public string? UserName { get; set; }
        public Guid UserGuid { get; set; }
        public bool IsActive { get; set; }
        public bool IsAvailable { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PasswordHash { get; set; }
        public string CardNumberHash { get; set; }
        public string SecurityStamp { get; set; }
    }
}
