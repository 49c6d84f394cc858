/*
 * Keeps connection strings by name in a Dictionary. ConnectionStrings exposes that same
 * dictionary, so writes through it are seen by TryGet. TryAdd keeps the first value stored for a
 * name, while AddOrUpdate replaces it.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Lorvomex.Detal.DataAccess.Providers
{
    public class ConnectionStringContainer : IConnectionStringContainer
    {
        private readonly Dictionary<string, string> connectionStrings;

        public IDictionary<string, string> ConnectionStrings => connectionStrings;

        public ConnectionStringContainer()
        {
            this.connectionStrings = new Dictionary<string, string>();
        }

        public bool TryAdd(string name, string connectionString)
        {
            return this.connectionStrings.TryAdd(name, connectionString);
        }

        /// <summary>
        /// The lock is taken on the dictionary itself, so the existence check and the write happen
        /// as one step with respect to other AddOrUpdate calls.
        /// </summary>
        public void AddOrUpdate(string name, string connectionString)
        {
            lock (this.connectionStrings)
            {
                if (this.connectionStrings.ContainsKey(name))
                {
                    this.connectionStrings[name] = connectionString;
                    return;
                }

                this.connectionStrings.Add(name, connectionString);
            }
        }

        /// <summary>
        /// NotNullWhen(true) tells the compiler that connectionString is non-null only when true is
        /// returned.
        /// </summary>
        public bool TryGet(string name, [NotNullWhen(true)] out string? connectionString)
        {
            return this.connectionStrings.TryGetValue(name, out connectionString);
        }
    }
}
