/*
 * Registers a single version 15 step that creates the table from the inherited TableDefinition. It
 * then calls AlterProcedureDefinition with the same name and schema, passing false.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Domain.Common.TableDefinitions;

namespace Lorvomex.Detal.Server.Domain.Common.SqlCreators
{
	public class GiftCardSqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
	{
		private readonly IProcedureCreator procedureCreator;

		private readonly ITableCreator tableCreator;

		public GiftCardSqlCreator(IProcedureCreator procedureCreator, ITableCreator tableCreator)
		{
			this.procedureCreator = procedureCreator;
			this.tableCreator = tableCreator;
			// WorkstationSettingSqlCreator also registers version 15, each on its own instance
			// with its own handler.
			AddForVersion(15, ForVersion_15);
		}
		private void ForVersion_15()
		{
			tableCreator.CreateTable(TableDefinition);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);
		}
	}
}
