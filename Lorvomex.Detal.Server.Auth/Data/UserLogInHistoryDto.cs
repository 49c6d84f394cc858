/*
 * A single login event for display: user name, UTC time and login type.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Auth.Data
{
    public class UserLogInHistoryDto
    {
        public string UserName { get; set; }
        public DateTime LogInDateUtc { get; set; }
        public AppEnums.LogInType Type { get; set; }
    }
}
