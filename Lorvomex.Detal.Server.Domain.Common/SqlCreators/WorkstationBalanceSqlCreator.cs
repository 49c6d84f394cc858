/*
 * Registers two steps for one table. Version 2 only creates it from the inherited TableDefinition,
 * and version 5 calls MigrateTable with 2. It then makes the procedure calls, keyed on
 * WorkstationId as SqlDbType.Int.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Domain.Common.TableDefinitions;
using System.Data;

namespace Lorvomex.Detal.Server.Domain.Common.SqlCreators
{
	public class WorkstationBalanceSqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
	{
		private readonly IProcedureCreator procedureCreator;

		private readonly ITableCreator tableCreator;

		public WorkstationBalanceSqlCreator(IProcedureCreator procedureCreator, ITableCreator tableCreator)
		{
			this.procedureCreator = procedureCreator;
			this.tableCreator = tableCreator;
			AddForVersion(2, ForVersion_2);
			AddForVersion(5, ForVersion_5);
		}

		private void ForVersion_2()
		{
			// No procedure call is made at version 2; the procedures are first set up in
			// ForVersion_5.
			tableCreator.CreateTable(TableDefinition);
		}

		private void ForVersion_5()
		{
			// Migration number 2 is passed at version 5, so the migration number counts separately
			// from the version number.
			tableCreator.MigrateTable(TableDefinition, 2);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);
			procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "WorkstationId", SqlDbType.Int, true);
		}
	}
}
