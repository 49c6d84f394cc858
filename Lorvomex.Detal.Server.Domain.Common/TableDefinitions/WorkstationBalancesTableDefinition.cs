/*
 * Maps the WorkstationBalance entity to the pos.WorkstationBalances table and defines how that
 * table is built over versions. The constructor registers the column descriptions for the entity.
 * InitMigration creates the table with default columns, a Workstation column keyed to
 * pos.Workstations.Id, three decimal amounts and a DateTime. RenameWorkstationColumnMigration, at
 * version 2, renames Workstation to WorkstationId.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using System.Data;

namespace Lorvomex.Detal.Server.Domain.Common.TableDefinitions
{
    public class WorkstationBalanceTableDefinition : TableDefinition<WorkstationBalance>, Lorvomex.Detal.DataAccess.Definitions.ITableDefinition
    {
        public string Schema
        {
            get
            {
                return "pos";
            }
        }
        public string Name
        {
            get
            {
                return "WorkstationBalances";
            }
        }
        public WorkstationBalanceTableDefinition()
        {
            AddDefaultDescriptions();
            // This describes the column as WorkstationId, a name that exists only after the
            // version 2 rename, because InitMigration creates it as Workstation.
            AddDescription(s => s.WorkstationId, System.Data.SqlDbType.Int, null);
            AddDescription(s => s.Withdrawals, System.Data.SqlDbType.Decimal, null);
            AddDescription(s => s.Deposits, System.Data.SqlDbType.Decimal, null);
            AddDescription(s => s.CashBalance, System.Data.SqlDbType.Decimal, null);
            AddDescription(s => s.OperationDate, SqlDbType.DateTime, null);
        }

        public class InitMigration : MigrationDefinition<WorkstationBalance>, IMigrationDefinition
        {
            public InitMigration()
            {
                AsInitial();
                CreateDefaultColumns("AppUsers", "UserId", "pos");
                CreateColumn("Workstation", System.Data.SqlDbType.Int).SetForeignKey("Workstations", "Id", "pos");
                // Precision 18 with scale 2 keeps two fractional digits, so an amount such as
                // 1234.56 is stored exactly.
                CreateColumn(s => s.Withdrawals, System.Data.SqlDbType.Decimal).SetSize(18,2);
                CreateColumn(s => s.Deposits, System.Data.SqlDbType.Decimal).SetSize(18,2);
                CreateColumn(s => s.CashBalance, System.Data.SqlDbType.Decimal).SetSize(18,2);
                CreateColumn(s => s.OperationDate, SqlDbType.DateTime);
            }
        }

        /// <summary>
        /// Its SetVersion(2) call orders this step after InitMigration.
        /// </summary>
        public class RenameWorkstationColumnMigration : MigrationDefinition<WorkstationBalance>, IMigrationDefinition
        {
            public RenameWorkstationColumnMigration()
            {
                SetVersion(2);
                AlterColumn("Workstation", System.Data.SqlDbType.Int, false)
                    .ChangeName("WorkstationId");
            }
        }
    }
}
