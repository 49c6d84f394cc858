/*
 * Registers two steps for one table. Version 21 creates it from the inherited TableDefinition, and
 * version 22 calls MigrateTable with 2; each step then calls AlterProcedureDefinition for the same
 * name and schema.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Domain.Common.TableDefinitions;

namespace Lorvomex.Detal.Server.Domain.Common.SqlCreators
{
	public class LabelSqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
	{
		private readonly IProcedureCreator procedureCreator;

		private readonly ITableCreator tableCreator;

		public LabelSqlCreator(IProcedureCreator procedureCreator, ITableCreator tableCreator)
		{
			this.procedureCreator = procedureCreator;
			this.tableCreator = tableCreator;
			AddForVersion(21, ForVersion_21);
			AddForVersion(22, ForVersion_22);
		}
		private void ForVersion_21()
		{
			tableCreator.CreateTable(TableDefinition);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);
		}

		private void ForVersion_22()
		{
			// The AlterProcedureDefinition call is repeated after MigrateTable, so in both
			// versions the procedure call follows the table change.
			tableCreator.MigrateTable(TableDefinition, 2);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);
		}
	}
}
