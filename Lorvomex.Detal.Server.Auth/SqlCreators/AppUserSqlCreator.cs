/*
 * Registers the version 1 database setup for the application-user table with the versioned
 * SqlCreatorDefinition base. That step creates the table from the inherited TableDefinition and
 * then defines its generated stored procedures, including a set keyed by UserId.
 */
using System.Data;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Services;

namespace Lorvomex.Detal.Server.Auth.SqlCreators
{
    public class AppUserSqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
    {
        private readonly IProcedureCreator procedureCreator;
        private readonly ITableCreator tableCreator;

        public AppUserSqlCreator(IProcedureCreator procedureCreator, ITableCreator tableCreator)
        {
            this.procedureCreator = procedureCreator;
            this.tableCreator = tableCreator;

            // Version 1 is the only version this creator registers, so the table and its
            // procedures are set up in a single step.
            AddForVersion(1, ForVersion_1);
        }

        private void ForVersion_1()
        {
            // The table is created before the procedures, which are generated from the same
            // definition.
            tableCreator.CreateTable(TableDefinition);


            procedureCreator.AlterProcedureDefinition(
                TableDefinition.Name, TableDefinition.Schema, excludeInsertIdReturn: false);

            procedureCreator.AlterProcedureDefinitionOneKey(
                TableDefinition.Name, TableDefinition.Schema,
                "UserId", SqlDbType.Int, true);
        }
    }
}
