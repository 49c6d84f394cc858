/*
 * Registers two versioned steps for the refresh-token table with the SqlCreatorDefinition base.
 * Version 2 only creates the table. Version 5 migrates it and then defines the generated
 * procedures: general ones, ones keyed by UserId, and ones keyed by UserId plus Sid.
 */
using System.Data;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Services;

namespace Lorvomex.Detal.Server.Auth.SqlCreators
{
    public class RefreshTokenSqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
    {
        private readonly IProcedureCreator procedureCreator;
        private readonly ITableCreator tableCreator;

        public RefreshTokenSqlCreator(IProcedureCreator procedureCreator, ITableCreator tableCreator)
        {
            this.procedureCreator = procedureCreator;
            this.tableCreator = tableCreator;
            // The table exists from version 2, but it gets no procedures until version 5.
            AddForVersion(2, ForVersion_2);
            AddForVersion(5, ForVersion_5);
        }

        private void ForVersion_2()
        {
            tableCreator.CreateTable(TableDefinition);
        }

        private void ForVersion_5()
        {
            // Passes 2, the version under which ForVersion_2 created the table, before the
            // procedures are regenerated against the migrated shape.
            tableCreator.MigrateTable(TableDefinition, 2);

            procedureCreator.AlterProcedureDefinition(TableDefinition.Name,
                        TableDefinition.Schema, excludeInsertIdReturn: false);

                    procedureCreator.AlterProcedureDefinitionOneKey(
                        TableDefinition.Name, TableDefinition.Schema, 
                        "UserId", SqlDbType.Int, false);

                    // The two-key procedures look rows up by the UserId and Sid pair, with Sid as
                    // a uniqueidentifier.
                    procedureCreator.AlterProcedureDefinitionTwoKeys(TableDefinition.Name,
                        TableDefinition.Schema, "UserId", SqlDbType.Int, "Sid",
                        SqlDbType.UniqueIdentifier, false);
        }
    }
}
