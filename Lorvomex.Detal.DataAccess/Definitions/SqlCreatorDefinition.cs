/*
 * Base for creators that collect actions per database version in two maps. AddForVersion fills the
 * map that RunInScope runs, AddBeforeVersion fills the map that RunOutOfScope runs, and both
 * record the version in DbVersions. Actions run in the order they were added, and a version with
 * no actions runs nothing.
 */
using System.Collections.Concurrent;

namespace Lorvomex.Detal.DataAccess.Definitions
{
    public abstract class SqlCreatorDefinition
    {
        /// <summary>
        /// Union of the versions from both Add methods; e.g. AddForVersion(2, a),
        /// AddBeforeVersion(2, b) and AddForVersion(5, c) give {2, 5}, after which RunInScope(2)
        /// runs a and RunOutOfScope(2) runs b.
        /// </summary>
        private HashSet<int> dbVersions;
        private ConcurrentDictionary<int, List<Action>> actionsForVersion;
        private ConcurrentDictionary<int, List<Action>> actionsBeforeVersion;

        public IReadOnlyCollection<int> DbVersions => this.dbVersions;

        protected ITableDefinition TableDefinition { get; private set; }

        public SqlCreatorDefinition()
        {
            this.dbVersions = new HashSet<int>();
            this.actionsForVersion = new ConcurrentDictionary<int, List<Action>>();
            this.actionsBeforeVersion = new ConcurrentDictionary<int, List<Action>>();
        }

        protected void AddBeforeVersion(int version, Action action)
        {
            dbVersions.Add(version);

            actionsBeforeVersion.AddOrUpdate(version,
                _version => new List<Action> { action },
                (_version, actions) =>
                {
                    actions.Add(action);

                    return actions;
                });
        }

        protected void AddForVersion(int version, Action action)
        {
            dbVersions.Add(version);

            actionsForVersion.AddOrUpdate(version,
                _version => new List<Action> { action },
                (_version, actions) =>
                {
                    actions.Add(action);

                    return actions;
                });
        }

        public virtual void RunInScope(int version)
        {
            if (actionsForVersion.TryGetValue(version, out List<Action> actions))
            {
                foreach (var item in actions)
                {
                    item.Invoke();
                }
            }
        }

        public virtual void RunOutOfScope(int version)
        {
            if (actionsBeforeVersion.TryGetValue(version, out List<Action> actions))
            {
                foreach (var item in actions)
                {
                    item.Invoke();
                }
            }
        }

        /// <summary>
        /// Stores the table on this instance and returns the same instance, so one instance bound
        /// to two tables keeps only the last. The cast throws InvalidCastException unless the
        /// derived class implements ISqlCreatorDefinition.
        /// </summary>
        public ISqlCreatorDefinition ForTable(ITableDefinition table)
        {
            this.TableDefinition = table;

            return (ISqlCreatorDefinition)this;
        }
    }
}
