/*
 * Collects scheme names in a HashSet, so adding one already present changes nothing, and exposes
 * them only as a read-only set.
 */
using System.Collections.Generic;

namespace Lorvomex.Detal.DataAccess.Providers
{
    public class SchemeContainer : ISchemeContainer
    {
        private HashSet<string> schemes;

        public IReadOnlySet<string> Schemes => this.schemes;

        public SchemeContainer()
        {
            schemes = new HashSet<string>();
        }

        public void Add(string scheme)
        {
            schemes.Add(scheme);
        }
    }
}
