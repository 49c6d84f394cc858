/*
 * Fluent helper returned by SqlModuleDefinition.CustomizeTable that attaches creators and
 * migrations to one table; each method returns the same builder so calls can chain.
 */
namespace Lorvomex.Detal.DataAccess.Definitions
{
    public class CustomizeTableBuilder<TTable> where TTable : ITableDefinition
    {
        private readonly SqlModuleDefinition module;
        private readonly TTable table;

        public CustomizeTableBuilder(SqlModuleDefinition module, TTable table)
        {
            this.module = module;
            this.table = table;
        }

        public CustomizeTableBuilder<TTable> AddCreator<TCreator>(TCreator sqlCreator)
            where TCreator : ISqlCreatorDefinition
        {
            // The creator is bound to this table through ForTable before the module records it, so
            // it enters the module's Creators list already tied to the table.
            this.module.AddCreator<ISqlCreatorDefinition>(sqlCreator.ForTable(table));

            return this;
        }

        public CustomizeTableBuilder<TTable> AddMigration<TMigration>(TMigration migration)
            where TMigration : IMigrationDefinition
        {
            this.table.AddMigration(migration);

            return this;
        }
    }
}
