/*
 * Registers a version 1 step that creates the table from the inherited TableDefinition and calls
 * AlterProcedureDefinition for it. It then calls AlterProcedureDefinitionOneKey keyed on a Guid
 * column typed SqlDbType.UniqueIdentifier.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Domain.Common.TableDefinitions;
using System.Data;

namespace Lorvomex.Detal.Server.Domain.Common.SqlCreators
{
	public class SettingSqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
	{
		private readonly IProcedureCreator procedureCreator;

		private readonly ITableCreator tableCreator;
		private readonly DapperRepository dapperRepository;

		public SettingSqlCreator(
			IProcedureCreator procedureCreator,
			ITableCreator tableCreator,
			DapperRepository dapperRepository)
		{
			this.procedureCreator = procedureCreator;
			this.tableCreator = tableCreator;
			this.dapperRepository = dapperRepository;
			// Version 1 is the lowest version registered by the creators here;
			// WorkstationSqlCreator also registers it.
			AddForVersion(1, ForVersion_1);
		}
		private void ForVersion_1()
		{
			tableCreator.CreateTable(TableDefinition);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);
			// The key type is given as SqlDbType.UniqueIdentifier rather than as a text type such
			// as the nvarchar literals other creators pass.
			procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "Guid", SqlDbType.UniqueIdentifier, true);
		}
	}
}
