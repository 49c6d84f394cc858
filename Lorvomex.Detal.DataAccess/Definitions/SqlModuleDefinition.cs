/*
 * Base for a SQL module's definition. Derived classes call CustomizeTable to register each table
 * in the shared ITableDefinitionContainer, keyed by its entity type, and in Tables, then chain
 * creators and migrations through the returned builder. AddBeforeVersion and AddAfterVersion queue
 * actions per version number in dictionaries that are exposed for callers to run.
 */
using System.Collections.Concurrent;
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.DataAccess.Services;

namespace Lorvomex.Detal.DataAccess.Definitions
{
    public abstract class SqlModuleDefinition
    {
        private HashSet<int> dbVersions;
        private ConcurrentDictionary<int, List<Action>> actionsAfterVersion;
        private ConcurrentDictionary<int, List<Action>> actionsBeforeVersion;
        private List<ISqlCreatorDefinition> creators;
        private List<ITableDefinition> tables;

        /// <summary>
        /// Shared registry outside this module; AddTable writes to it before adding to the local
        /// list, so a Register call that throws leaves Tables unchanged.
        /// </summary>
        private readonly ITableDefinitionContainer tableDefinitionContainer;

        public IReadOnlyList<ISqlCreatorDefinition> Creators => this.creators;

        public IReadOnlyList<ITableDefinition> Tables => this.tables;

        public ConcurrentDictionary<int, List<Action>> ActionsBeforeVersion => this.actionsBeforeVersion;

        public ConcurrentDictionary<int, List<Action>> ActionsAfterVersion => this.actionsAfterVersion;

        public SqlModuleDefinition(ITableDefinitionContainer tableDefinitionContainer)
        {
            this.dbVersions = new HashSet<int>();
            this.actionsAfterVersion = new ConcurrentDictionary<int, List<Action>>();
            this.actionsBeforeVersion = new ConcurrentDictionary<int, List<Action>>();
            this.creators = new List<ISqlCreatorDefinition>();
            this.tables = new List<ITableDefinition>();

            this.tableDefinitionContainer = tableDefinitionContainer;
        }

        /// <summary>
        /// Registration happens at once, even if the returned builder is never used, so a table
        /// with no creators or migrations is still listed.
        /// </summary>
        protected CustomizeTableBuilder<T> CustomizeTable<T>(T table) where T : ITableDefinition
        {
            AddTable(table);

            return new CustomizeTableBuilder<T>(this, table);
        }

        internal T AddTable<T>(T definition) where T : ITableDefinition
        {
            tableDefinitionContainer.Register(definition.Type, definition);

            tables.Add(definition);

            return definition;
        }

        internal T AddCreator<T>(T sqlCreator) where T : ISqlCreatorDefinition
        {
            this.creators.Add(sqlCreator);

            return sqlCreator;
        }

        /// <summary>
        /// AddOrUpdate starts a one-item list for a new version and appends to the existing list
        /// otherwise; e.g. AddBeforeVersion(3, a) then AddBeforeVersion(3, b) leaves
        /// ActionsBeforeVersion[3] as [a, b].
        /// </summary>
        public void AddBeforeVersion(int version, Action action)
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

        public void AddAfterVersion(int version, Action action)
        {
            dbVersions.Add(version);

            actionsAfterVersion.AddOrUpdate(version,
                _version => new List<Action> { action },
                (_version, actions) =>
                {
                    actions.Add(action);

                    return actions;
                });
        }
    }
}
