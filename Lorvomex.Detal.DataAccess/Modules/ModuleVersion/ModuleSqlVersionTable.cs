/*
 * Describes the module version table, dbo.POS_ModuleSqlVersions, and its first migration. The
 * constructor's descriptions and the columns that InitMigration creates cover the same three
 * properties with the same SqlDbTypes.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Migrations;
using System.Data;

namespace Lorvomex.Detal.DataAccess.Modules.ModuleVersion;

public class ModuleSqlVersionTable : TableDefinition<ModuleSqlVersion>, ITableDefinition
{
    public string Schema => "dbo";

    public string Name => "POS_ModuleSqlVersions";

    public ModuleSqlVersionTable()
    {
        AddDefaultDescriptions();

        AddDescription(x => x.ModuleGuid, SqlDbType.UniqueIdentifier);
        AddDescription(x => x.ModuleDescription, SqlDbType.NVarChar);
        AddDescription(x => x.ModuleVersion, SqlDbType.Int);
    }

    public class InitMigration : MigrationDefinition<ModuleSqlVersion>, IMigrationDefinition
    {
        public InitMigration()
        {
            // Called first, so the definition is marked initial with Version 1 before any column
            // is added.
            AsInitial();

            this.CreateDefaultColumns();

            this.CreateColumn(x => x.ModuleGuid, SqlDbType.UniqueIdentifier);
            // SetSizeMax is accepted because this column is NVarChar.
            this.CreateColumn(x => x.ModuleDescription, SqlDbType.NVarChar).SetSizeMax();
            this.CreateColumn(x => x.ModuleVersion, SqlDbType.Int);
        }
    }
}
