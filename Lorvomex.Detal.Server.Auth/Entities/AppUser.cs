/*
 * A stored user entity that extends DefaultEntity with a user id, password and card hashes, and a
 * security stamp.
 */
using Lorvomex.Detal.DataAccess.Abstractions;

namespace Lorvomex.Detal.Server.Auth.Entities
{
    public class AppUser : DefaultEntity
    {
        public int UserId { get; set; }
        public string PasswordHash { get; set; }
        public string CardNumberHash { get; set; }
        public string SecurityStamp { get; set; }
    }
}
