/*
 * Maps UserLoginHistory to pos.UsersLogInHistory, with one row per login holding an identity Id,
 * the user, the UTC login time and a type code. The constructor describes the columns and
 * InitMigration creates them.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.Server.Auth.Entities;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Data;

namespace Lorvomex.Detal.Server.Auth.TableDefinitions;

public class UserLoginHistoryTable : TableDefinition<UserLoginHistory>, ITableDefinition
{
    public string Schema => "pos";

    public string Name => "UsersLogInHistory";

    public UserLoginHistoryTable()
    {
        base.AddDescription(s => s.Id, SqlDbType.Int).AsIdentifier();
        base.AddDescription(s => s.UserId, SqlDbType.Int);
        base.AddDescription(s => s.LogInDateUtc, SqlDbType.DateTime);
        // Type is stored as a smallint, so its values must fit between -32768 and 32767.
        base.AddDescription(s => s.Type, SqlDbType.SmallInt);
    }


    public class InitMigration : MigrationDefinition<UserLoginHistory>, IMigrationDefinition
    {
        public InitMigration()
        {
            base.AsInitial();

            base.CreateColumn(s => s.Id, SqlDbType.Int).AsIdentifier();
            // Each row must refer to an existing AppUsers.UserId.
            base.CreateColumn(s => s.UserId, SqlDbType.Int).SetForeignKey("AppUsers", "UserId");
            base.CreateColumn(s => s.LogInDateUtc, SqlDbType.DateTime);
            base.CreateColumn(s => s.Type, SqlDbType.SmallInt);
        }
    }
}
