/*
 * Registers a single version 17 step: create the table from the inherited TableDefinition, then
 * call AlterProcedureDefinition for its name and schema with false.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Domain.Common.TableDefinitions;

namespace Lorvomex.Detal.Server.Domain.Common.SqlCreators
{
	public class GiftCardTransactionSqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
	{
		private readonly IProcedureCreator procedureCreator;

		private readonly ITableCreator tableCreator;

		public GiftCardTransactionSqlCreator(IProcedureCreator procedureCreator, ITableCreator tableCreator)
		{
			this.procedureCreator = procedureCreator;
			this.tableCreator = tableCreator;
			// Other creators add later steps with a second AddForVersion call and a MigrateTable
			// handler; this one registers only version 17.
			AddForVersion(17, ForVersion_17);
		}

		private void ForVersion_17()
		{
			tableCreator.CreateTable(TableDefinition);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);
		}
	}
}
