/*
 * Maps AppUser to pos.AppUsers. The constructor describes the columns used for reads and writes.
 * InitiMigration creates the table with the default columns, a unique UserId, unbounded hash
 * columns and a nullable security stamp of up to 256 characters.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.Server.Auth.Entities;
using System.Data;

namespace Lorvomex.Detal.Server.Auth.TableDefinitions;

public class AppUserTable : TableDefinition<AppUser>, ITableDefinition
{
    public string Schema => "pos";

    public string Name => "AppUsers";

    public AppUserTable()
    {
        base.AddDefaultDescriptions();

        base.AddDescription(s => s.UserId, SqlDbType.Int);
        base.AddDescription(s => s.PasswordHash, SqlDbType.NVarChar);
        base.AddDescription(s => s.CardNumberHash, SqlDbType.NVarChar);
        base.AddDescription(s => s.SecurityStamp, SqlDbType.NVarChar);
    }

    public class InitiMigration : MigrationDefinition<AppUser>, IMigrationDefinition
    {
        public InitiMigration()
        {
            base.AsInitial();
            base.CreateDefaultColumns();

            // Unique because RefreshTokens and UsersLogInHistory declare foreign keys to
            // AppUsers.UserId, and SQL Server requires a foreign key to reference a unique key.
            base.CreateColumn(s => s.UserId, SqlDbType.Int).AsUnique();
            base.CreateColumn(s => s.PasswordHash, SqlDbType.NVarChar).SetSizeMax();
            base.CreateColumn(s => s.CardNumberHash, SqlDbType.NVarChar).SetSizeMax();
            base.CreateColumn(s => s.SecurityStamp, SqlDbType.NVarChar).SetSize(256).AsNullable();
        }
    }
}
