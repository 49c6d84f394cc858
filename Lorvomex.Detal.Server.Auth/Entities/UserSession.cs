/*
 * A stored session row linking a user and a session Guid to the last UTC response time.
 */
namespace Lorvomex.Detal.Server.Auth.Entities
{
    public class UserSession
    {
        public int? Id { get; set; }
        public int UserId { get; set; }
        public Guid Sid { get; set; }
        public DateTime LastRespondUtc { get; set; }
    }
}
