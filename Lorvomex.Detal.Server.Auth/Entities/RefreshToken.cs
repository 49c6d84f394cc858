/*
 * A stored refresh token: nullable Id, owning user, token text, session Guid, and UTC expiry and
 * generation times.
 */
namespace Lorvomex.Detal.Server.Auth.Entities
{
    public class RefreshToken
    {
        public int? Id { get; set; }
        public int UserId { get; set; }
        public string? Token { get; set; }
        public Guid Sid { get; set; }
        public DateTime ExpireDateUtc { get; set; }
        public DateTime GenerateDateUtc { get; set; }
    }
}
