/*
 * Registers a version 16 step that creates the table from the inherited TableDefinition. It then
 * makes two procedure calls against the same name and schema, the second keyed on a CardNumber
 * column.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Domain.Common.TableDefinitions;

namespace Lorvomex.Detal.Server.Domain.Common.SqlCreators
{
	public class GiftCardReleaseSqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
	{
		private readonly IProcedureCreator procedureCreator;

		private readonly ITableCreator tableCreator;

		public GiftCardReleaseSqlCreator(IProcedureCreator procedureCreator, ITableCreator tableCreator)
		{
			this.procedureCreator = procedureCreator;
			this.tableCreator = tableCreator;
			AddForVersion(16, ForVersion_16);
		}

		private void ForVersion_16()
		{
			tableCreator.CreateTable(TableDefinition);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);
			// Unlike the SqlDbType overload used by other creators, this call passes the key's SQL
			// type as the literal text nvarchar(100).
			procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "CardNumber", "nvarchar(100)", true);
		}
	}
}
