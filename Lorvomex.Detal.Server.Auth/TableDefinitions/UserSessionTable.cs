/*
 * Describes the pos.UserSessions table in two forms: column descriptions mapped to UserSession
 * properties, and an initial migration that creates those columns. The column list and types match
 * in both: an identity Id, UserId, LastRespondUtc and Sid.
 */
using System.Data;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.Server.Auth.Entities;

namespace Lorvomex.Detal.Server.Auth.TableDefinitions
{
    public class UserSessionTable : TableDefinition<UserSession>, ITableDefinition
    {
        public string Schema => "pos";
        public string Name => "UserSessions";

        public UserSessionTable()
        {
            // Id is marked as the identifier column; the migration below does the same, so the two
            // stay in line.
            AddDescription(s => s.Id, SqlDbType.Int)
                .AsIdentifier();
            AddDescription(s => s.UserId, SqlDbType.Int);
            AddDescription(s => s.LastRespondUtc, SqlDbType.DateTime);
            AddDescription(s => s.Sid, SqlDbType.UniqueIdentifier);
        }

        /// <summary>
        /// The initial migration; unlike the description above, it also gives UserId a foreign key.
        /// </summary>
        public class InitMigration : MigrationDefinition<UserSession>, IMigrationDefinition
        {
            public InitMigration()
            {
                // Marks this as the initial migration for the table.
                AsInitial();

                CreateColumn(s => s.Id, SqlDbType.Int)
                    .AsIdentifier();
                // UserId references pos.AppUsers.UserId, so a session row needs an existing user
                // row.
                CreateColumn(s => s.UserId, SqlDbType.Int)
                    .SetForeignKey("AppUsers", "UserId", "pos");
                CreateColumn(s => s.LastRespondUtc, SqlDbType.DateTime);
                CreateColumn(s => s.Sid, SqlDbType.UniqueIdentifier);
            }
        }
    }
}
