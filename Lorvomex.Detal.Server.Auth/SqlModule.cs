/*
 * Declares the authentication module's database schema: four tables in pos, each with its SQL
 * creator and its migrations in the order given. It also exposes what the data-access layer uses
 * to identify the module: the namespace holding its SQL files, a fixed Guid, a description and the
 * schema version.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Auth.SqlCreators;
using Lorvomex.Detal.Server.Auth.TableDefinitions;

namespace Lorvomex.Detal.Server.Auth;

public class SqlModule : SqlModuleDefinition, ISqlModuleDefinition
{
    public SqlModule(ITableDefinitionContainer tableDefinitionContainer, IProcedureCreator procedureCreator, ITableCreator tableCreator) : base(tableDefinitionContainer)
    {
        base.CustomizeTable(new AppUserTable()).AddCreator(new AppUserSqlCreator(procedureCreator, tableCreator))
            .AddMigration<AppUserTable.InitiMigration>(new());

        // Refresh tokens have two migrations: the initial table, then the change of Sid to
        // uniqueidentifier, marked as version 2.
        base.CustomizeTable(new RefreshTokenTable()).AddCreator(new RefreshTokenSqlCreator(procedureCreator, tableCreator))
            .AddMigration<RefreshTokenTable.InitMigration>(new())
            .AddMigration<RefreshTokenTable.ChangeSidTypeMigration>(new());

        base.CustomizeTable(new UserLoginHistoryTable()).AddCreator(new UserLoginHistorySqlCreator(procedureCreator, tableCreator))
            .AddMigration<UserLoginHistoryTable.InitMigration>(new());

        base.CustomizeTable(new UserSessionTable()).AddCreator(new UserSessionSqlCreator(procedureCreator, tableCreator))
            .AddMigration<UserSessionTable.InitMigration>(new());
    }

    public string SqlFilesNamespace => "Lorvomex.Detal.Server.Auth.Sql";

    public Guid ModuleGuid => new("54F82B75-C241-413B-936A-A82A20D14E7C");

    public string ModuleDescription => "Moduł autoryzacji";

    public int DbVersion => 6;
}
