/*
 * Registers two steps for the table in the inherited TableDefinition: version 10 creates it and
 * version 30 calls MigrateTable with 2. Both steps then make the same three procedure calls in the
 * same order. These are AlterProcedureDefinition, then AlterProcedureDefinitionOneKey for
 * WorkstationId, then for AdditionalPaymentMethodId, each as SqlDbType.Int with false.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Domain.Common.TableDefinitions;
using System.Data;

namespace Lorvomex.Detal.Server.Domain.Common.SqlCreators
{
	public class WorkstationAdditionalPaymentMethodSettingsSqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
	{
		private readonly IProcedureCreator procedureCreator;

		private readonly ITableCreator tableCreator;

		public WorkstationAdditionalPaymentMethodSettingsSqlCreator(
			IProcedureCreator procedureCreator,
			ITableCreator tableCreator)
		{
			this.procedureCreator = procedureCreator;
			this.tableCreator = tableCreator;
			// The constructor calls pair each version with its handler; source order does not, and
			// ForVersion_30 is declared above ForVersion_10.
			AddForVersion(10, ForVersion_10);
			AddForVersion(30, ForVersion_30);
		}
		private void ForVersion_30()
		{
			tableCreator.MigrateTable(TableDefinition, 2);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);
			// Both single-key calls pass false as the last argument, while the single-key calls in
			// the other creators pass true.
			procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "WorkstationId", SqlDbType.Int, false);
			procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "AdditionalPaymentMethodId", SqlDbType.Int, false);
		}

		private void ForVersion_10()
		{
			tableCreator.CreateTable(TableDefinition);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);

			procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "WorkstationId", SqlDbType.Int, false);
			procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "AdditionalPaymentMethodId", SqlDbType.Int, false);
		}
	}
}
