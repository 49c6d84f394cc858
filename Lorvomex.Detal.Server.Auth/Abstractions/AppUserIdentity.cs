/*
 * A mutable user record that implements IIdentity and adds account data such as names, ids,
 * credential hashes and a security stamp. AuthenticationType defaults to "App" and IsAuthenticated
 * to true.
 */
using System.Security.Principal;

namespace Lorvomex.Detal.Server.Auth.Abstractions
{
    public class AppUserIdentity : IIdentity
    {
        public string Name { get; set; }
        public string AuthenticationType { get; set; } = "App";
        /// <summary>
        /// Defaults to true, so any instance built without setting it reports itself as
        /// authenticated.
        /// </summary>
        public bool IsAuthenticated { get; set; } = true;
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Guid Guid { get; set; }
        public int Id { get; set; }
        public string NormalizedUserName { get; set; }
        public string PasswordHash { get; set; }
        public string CardNumberHash { get; set; }
        public bool IsActive { get; set; }
        public bool IsAvailable { get; set; }
        public string SecurityStamp { get; set; }
    }
}
