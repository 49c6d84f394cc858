/*
 * Registers the version 2 setup for the user login-history table. That step creates the table from
 * the inherited TableDefinition, then defines the generated stored procedures, including a set
 * keyed by UserId.
 */
using System.Data;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Services;

namespace Lorvomex.Detal.Server.Auth.SqlCreators
{
    public class UserLoginHistorySqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
    {
        private readonly IProcedureCreator procedureCreator;
        private readonly ITableCreator tableCreator;

        public UserLoginHistorySqlCreator(IProcedureCreator procedureCreator, ITableCreator tableCreator)
        {
            this.procedureCreator = procedureCreator;
            this.tableCreator = tableCreator;
            // Only version 2 is registered, so the table and its procedures appear together at
            // that version.
            AddForVersion(2, ForVersion_2);
        }

        private void ForVersion_2()
        {
            tableCreator.CreateTable(TableDefinition);

            procedureCreator.AlterProcedureDefinition(
               TableDefinition.Name, TableDefinition.Schema, excludeInsertIdReturn: false);

            // UserId is an int key here; the final argument is false, as in the other non-AppUser
            // creators.
            procedureCreator.AlterProcedureDefinitionOneKey(
                TableDefinition.Name, TableDefinition.Schema,
                "UserId", SqlDbType.Int, false);
        }
    }
}
