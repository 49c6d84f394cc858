/*
 * A stored login event keyed by user id, with its UTC time and login type; Id may be null.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Auth.Entities
{
    public class UserLoginHistory
    {
        public int? Id { get; set; }
        public int UserId { get; set; }
        public DateTime LogInDateUtc { get; set; }
        public AppEnums.LogInType Type { get; set; }
    }
}
