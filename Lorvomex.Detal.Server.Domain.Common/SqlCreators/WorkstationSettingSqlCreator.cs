/*
 * Registers eight schema steps for one table. Version 3 only creates it from the inherited
 * TableDefinition. Every later step calls MigrateTable with the next migration number, from 2 up
 * to 8, then repeats the same two procedure calls: AlterProcedureDefinition, and
 * AlterProcedureDefinitionOneKey keyed on WorkstationId as SqlDbType.Int with true. The migration
 * number counts apart from the version: version 4 passes 2, and version 30 passes 8.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Domain.Common.TableDefinitions;
using System.Data;

namespace Lorvomex.Detal.Server.Domain.Common.SqlCreators
{
	public class WorkstationSettingSqlCreator : SqlCreatorDefinition, ISqlCreatorDefinition
	{
		private readonly IProcedureCreator procedureCreator;

		private readonly ITableCreator tableCreator;

		public WorkstationSettingSqlCreator(IProcedureCreator procedureCreator, ITableCreator tableCreator)
		{
			this.procedureCreator = procedureCreator;
			this.tableCreator = tableCreator;
			// The versions are registered as 3, 4, 7, 14, 15, 24, 29 and 30. Along that list each
			// handler's MigrateTable argument rises by one, and no steps are registered for the
			// versions in between.
			AddForVersion(3, ForVersion_3);
			AddForVersion(4, ForVersion_4);
			AddForVersion(7, ForVersion_7);
			AddForVersion(14, ForVersion_14);
			AddForVersion(15, ForVersion_15);
			AddForVersion(24, ForVersion_24);
			AddForVersion(29, ForVersion_29);
			AddForVersion(30, ForVersion_30);
		}
		private void ForVersion_3()
		{
			// Only the table is created at version 3; the procedures are first set up in
			// ForVersion_4, after the first migration.
			tableCreator.CreateTable(TableDefinition);
		}

		private void ForVersion_4()
		{
			tableCreator.MigrateTable(TableDefinition, 2);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);
			procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "WorkstationId", SqlDbType.Int, true);
		}
		private void ForVersion_7()
		{
			tableCreator.MigrateTable(TableDefinition, 3);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);
			procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "WorkstationId", SqlDbType.Int, true);
		}

		private void ForVersion_14()
		{
			tableCreator.MigrateTable(TableDefinition, 4);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);
			procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "WorkstationId", SqlDbType.Int, true);
		}

		private void ForVersion_15()
		{
			tableCreator.MigrateTable(TableDefinition, 5);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);
			procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "WorkstationId", SqlDbType.Int, true);
		}



		private void ForVersion_24()
		{
			tableCreator.MigrateTable(TableDefinition, 6);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);
			procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "WorkstationId", SqlDbType.Int, true);
		}
		/// <summary>
		/// This handler is declared above ForVersion_29 but is paired with version 30, which the
		/// constructor registers last. Its argument 8 follows the 7 used at version 29.
		/// </summary>
		private void ForVersion_30()
		{
			tableCreator.MigrateTable(TableDefinition, 8);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);
			procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "WorkstationId", SqlDbType.Int, true);
		}

		private void ForVersion_29()
		{
			tableCreator.MigrateTable(TableDefinition, 7);
			procedureCreator.AlterProcedureDefinition(TableDefinition.Name, TableDefinition.Schema, false);
			procedureCreator.AlterProcedureDefinitionOneKey(TableDefinition.Name, TableDefinition.Schema, "WorkstationId", SqlDbType.Int, true);
		}
	}
}
