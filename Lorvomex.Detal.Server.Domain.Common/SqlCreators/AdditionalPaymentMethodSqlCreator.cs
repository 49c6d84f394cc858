/*
 * Registers one schema step for version 10. The step creates the table described by the inherited
 * TableDefinition, then calls AlterProcedureDefinition with that table's name and schema, passing
 * false.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Domain.Common.TableDefinitions;

namespace Lorvomex.Detal.Server.Domain.Common.SqlCreators
{
	public class AdditionalPaymentMethodSqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
	{
		private readonly IProcedureCreator procedureCreator;

		private readonly ITableCreator tableCreator;

		public AdditionalPaymentMethodSqlCreator(IProcedureCreator procedureCreator, ITableCreator tableCreator)
		{
			this.procedureCreator = procedureCreator;
			this.tableCreator = tableCreator;
			// Pairs version 10 with ForVersion_10; the handler is passed as a delegate rather than
			// called here.
			AddForVersion(10, ForVersion_10);
		}

		private void ForVersion_10()
		{
			tableCreator.CreateTable(TableDefinition);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);
		}
	}
}
