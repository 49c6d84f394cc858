/*
 * Immutable licence data: user limit, expiry date, Nip value, demo flag and key. Copy builds a new
 * instance from the same five values; each is a value type or a string, so the copy shares nothing
 * mutable with the original.
 */
namespace Lorvomex.Detal.DataAccess.Abstractions
{
    public class Licence
    {
        public int UserLimit { get; }
        public DateTime ExpireDate { get; }
        public string Nip { get; }
        public bool IsDemo { get; }
        public string Key { get; }

        public Licence(int userLimit, DateTime expireDate, string nip, bool isDemo, string key)
        {
            UserLimit = userLimit;
            ExpireDate = expireDate;
            Nip = nip;
            IsDemo = isDemo;
            Key = key;
        }

        public Licence Copy()
        {
            return new Licence(this.UserLimit, this.ExpireDate, this.Nip, this.IsDemo, this.Key);
        }
    }
}
