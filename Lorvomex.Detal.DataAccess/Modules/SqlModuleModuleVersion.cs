/*
 * Module definition that wires the version table, its procedure creator and its initial migration
 * into the base SqlModuleDefinition. It also reports the module's Guid, description and database
 * version.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Modules.ModuleVersion;
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.DataAccess.Services;
using System;

namespace Lorvomex.Detal.DataAccess.Modules;

public class SqlModuleModuleVersion : SqlModuleDefinition, ISqlModuleDefinition
{
    public SqlModuleModuleVersion(ITableDefinitionContainer tableDefinitionContainer, IProcedureCreator procedureCreator) : base(tableDefinitionContainer)
    {
        CustomizeTable(new ModuleSqlVersionTable())
            .AddCreator(new ModuleSqlVersionSqlCreator(procedureCreator))
            .AddMigration(new ModuleSqlVersionTable.InitMigration());
    }

    public string SqlFilesNamespace => "Lorvomex.Detal.DataAccess.Modules.ModuleVersion.Sql";

    public Guid ModuleGuid => new Guid("00000000-0000-0000-0000-000000000000");

    public string ModuleDescription => "Moduł odpowiedzialny za zakładanie bazy";

    /// <summary>
    /// Equals the Version that AsInitial gives InitMigration and the version for which the creator
    /// registers procedures.
    /// </summary>
    public int DbVersion => 1;
}
