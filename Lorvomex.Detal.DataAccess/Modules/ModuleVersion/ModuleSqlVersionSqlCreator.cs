/*
 * Registers an action for database version 1. The action asks the procedure creator for the
 * table's procedures, including one keyed by the ModuleGuid column, using the table definition
 * that the base class supplies.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Services;

namespace Lorvomex.Detal.DataAccess.Modules.ModuleVersion
{
    public class ModuleSqlVersionSqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
    {
        private readonly IProcedureCreator procedureCreator;

        public ModuleSqlVersionSqlCreator(IProcedureCreator procedureCreator)
        {
            this.procedureCreator = procedureCreator;

            AddForVersion(1, proceduresForVersion_1);
        }

        private void proceduresForVersion_1()
        {
            procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);

            // The column name and type come from the ModuleGuid description, so they follow what
            // ModuleSqlVersionTable declares.
            procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, TableDefinition["ModuleGuid"].ColumnName, TableDefinition["ModuleGuid"].DbType, false);
        }
    }
}
