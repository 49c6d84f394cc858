/*
 * Describes the Workstations table in schema pos. The constructor adds the default descriptions
 * plus MachineName as NVarChar. The nested InitMigration marks itself initial, adds default
 * columns and then creates MachineName with size 250.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using System.Data;

namespace Lorvomex.Detal.Server.Domain.Common.TableDefinitions
{
	public class WorkstationTableDefinition : TableDefinition<Workstation>, ITableDefinition
	{
		public string Schema => "pos";

		public string Name => "Workstations";

		public WorkstationTableDefinition()
		{
			AddDefaultDescriptions();
			AddDescription(s => s.MachineName, SqlDbType.NVarChar);
		}

		public class InitMigration : MigrationDefinition<Workstation>, IMigrationDefinition
		{
			public InitMigration()
			{
				AsInitial();
				CreateDefaultColumns("AppUsers", "UserId", "pos");

				// This size of 250 matches the nvarchar(250) key type that WorkstationSqlCreator
				// passes for MachineName.
				CreateColumn(s => s.MachineName, SqlDbType.NVarChar).SetSize(250);
			}
		}
	}
}
